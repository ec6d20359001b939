/*
 * Saves the state of each mine-well entity as an integer under the "mineWells" key. On load it
 * fills the player data's position-keyed table of stored well states instead of changing entities.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    /// <summary> 存档-[矿井] </summary>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SerializeMineWellsSystem : SerializeEntitySystemBase
    {
        private EntityQuery entityQuery;

        protected override void OnCreate()
        {
            base.OnCreate();
            // Only MineWellsData is required here, yet the base Serialize reads CellPosData from
            // each match, so every mine well needs one.
            entityQuery = EntityManager.CreateEntityQuery(typeof(MineWellsData));
        }

        protected override void OnUpdate() { }

        protected override string Key => "mineWells";
        protected override EntityQuery EntityQuery => entityQuery;

        protected override void OnDeserializeStart()
        {
            // Emptied first, so entries from an earlier load do not mix with this one.
            torrevanWorld.playerData.storageMineWellsDatas.Clear();
        }

        protected override void SerializeEntity(JObject entityJsonObject, Entity entity)
        {
            var mineWells = GetComponent<MineWellsData>(entity);
            // The enum is stored by its integer value, so renumbering MineWellsData.State members
            // changes what existing saves mean.
            entityJsonObject.Add("state", (int)mineWells.state);
        }

        protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData)
        {
            torrevanWorld.playerData.storageMineWellsDatas.Add(cellPosData.Position, (MineWellsData.State) entityJsonObject["state"].Value<int>());
        }
    }
}
