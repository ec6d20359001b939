/*
 * Saves supply entities' display id and content (type, id, level, count) under "supply". Loaded
 * entries go into a lazily created list. When stage init finishes, they are copied into the
 * singleton's SpawnSupplyData buffer, the skip-time flag is raised for the frame, and
 * SpawnSupplySystem is updated immediately. The list is not cleared at load start, so entries stay
 * until the next stage-init finish consumes them.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    /// <inheritdoc cref="SupplyData"/>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SerializeSupplySystem : SerializeEntitySystemBase, IStageInitStateListener
    {
        private EntityQuery entityQuery;

        protected override void OnCreate()
        {
            base.OnCreate();
            entityQuery = EntityManager.CreateEntityQuery(typeof(SupplyData));
            // Looked up once at creation, so this depends on SpawnSupplySystem already existing in
            // the world when this system is created.
            spawnSupplySystem = World.GetExistingSystem<SpawnSupplySystem>();
        }

        protected override void OnUpdate() { }

        protected override string Key => "supply";
        protected override EntityQuery EntityQuery => entityQuery;

        protected override void SerializeEntity(JObject entityJsonObject, Entity entity)
        {
            var supplyData = GetComponent<SupplyData>(entity);
            entityJsonObject.Add("displayerId", supplyData.displayerId);
            entityJsonObject.Add("contentType", (int)supplyData.contentEntityType);
            entityJsonObject.Add("contentId", supplyData.contentEntityId);
            entityJsonObject.Add("contentLevel", supplyData.contentEntityLevel);
            // Count is stored as a string and rebuilt with BigNumber.Parse on load.
            entityJsonObject.Add("contentCount", supplyData.contentCount.ToString("G"));
        }

        protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData)
        {
            // Created on first use because there is no OnDeserializeStart override to create it.
            spawnSupplyDataList ??= new();
            spawnSupplyDataList.Add(new SpawnSupplyData
            {
                displayerId = entityJsonObject["displayerId"].Value<int>(),
                contentEntityType = (EntityType)entityJsonObject["contentType"].Value<int>(),
                contentEntityId = entityJsonObject["contentId"].Value<int>(),
                contentEntityLevel = entityJsonObject["contentLevel"].Value<int>(),
                contentCount = BigNumber.Parse(entityJsonObject["contentCount"].Value<string>()),
                isPlaceInSpecifiedCell = cellPosData.IsValid,
                row = cellPosData.row,
                col = cellPosData.col,
            });
        }

        private SpawnSupplySystem spawnSupplySystem;
        private System.Collections.Generic.List<SpawnSupplyData> spawnSupplyDataList;
        public void OnInitStageDidFinish()
        {
            // Covers both a null list and an empty one, since a null Count compared with 0 is
            // false.
            if (!(spawnSupplyDataList?.Count > 0))
            {
                return;
            }

            var entity = GetSingletonEntity<SingletonTag>();
            var skipTimeFlag = GetComponent<SkipTimeFlagData>(entity);
            // Raised before spawning so code run during this spawn sees a skipping frame;
            // SkipTimeSystem later recomputes this flag from its own SkipTimeData buffer.
            skipTimeFlag.isCurrentFrameSkippingTime = true;
            SetComponent(entity, skipTimeFlag);
            
            var supplyDataBuffer = GetBuffer<SpawnSupplyData>(entity);
            foreach (var supplyData in spawnSupplyDataList)
            {
                supplyDataBuffer.Add(supplyData);
            }
            // Cleared so a later stage init does not spawn the same supplies twice.
            spawnSupplyDataList.Clear();

            // Updated directly so the buffered supplies are consumed now rather than at the
            // system's scheduled time.
            spawnSupplySystem.Update();
        }
    }
}
