/*
 * Saves each health entity's current health as a "value" string under the "health" key. On load it
 * does not touch entities: it rebuilds the player data's position-keyed table of stored health
 * values. The base class adds the "pos" field and calls the per-entity methods.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    /// <summary>
    /// <see cref="HealthData"/>
    /// </summary>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SerializeHealthDataSystem : SerializeEntitySystemBase
    {
        private EntityQuery entityQuery;

        protected override void OnCreate()
        {
            base.OnCreate();
            // The query only requires HealthData, but the base Serialize reads CellPosData from
            // every matched entity, so each health entity must also carry CellPosData.
            entityQuery = EntityManager.CreateEntityQuery(typeof(HealthData));
        }

        protected override void OnUpdate() { }

        protected override string Key => "health";
        protected override EntityQuery EntityQuery => entityQuery;

        protected override void SerializeEntity(JObject entityJsonObject, Entity entity)
        {
            var healthData = GetComponent<HealthData>(entity);
            // Written as a "G"-formatted string and read back with BigNumber.Parse, so the round
            // trip depends on Parse accepting what ToString("G") produces.
            entityJsonObject.Add("value", healthData.currentHealth.ToString("G"));
        }

        protected override void OnDeserializeStart()
        {
            // Emptied before any entry is added, so the table holds only the positions from the
            // save being loaded.
            torrevanWorld.playerData.storageHealthDatas.Clear();
        }

        protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData)
        {
            torrevanWorld.playerData.storageHealthDatas.Add(cellPosData.Position, BigNumber.Parse(entityJsonObject["value"].Value<string>()));
        }
    }
}
