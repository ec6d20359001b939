/*
 * Saves each worker's id and level, plus the target's cell position when it has a manual target.
 * Loaded workers collect in a lazily created list. OnInitStageWillFinish moves them into the
 * singleton's SpawnWorkerData buffer. Unlike the supply and reward serializers, it does not update
 * a spawn system itself, so the buffer is consumed on that system's own schedule.
 */
using Newtonsoft.Json.Linq;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    /// <inheritdoc cref="WorkerData"/>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SerializeWorkerSystem : SerializeEntitySystemBase
    {
        private EntityQuery entityQuery;

        protected override void OnCreate()
        {
            base.OnCreate();
            // The query requires all four components that SerializeEntity and the base class read.
            entityQuery = EntityManager.CreateEntityQuery(
                typeof(WorkerData),
                typeof(LevelData),
                typeof(TargetData),
                typeof(CellPosData));
        }

        protected override void OnUpdate() { }

        protected override string Key => "worker";
        protected override EntityQuery EntityQuery => entityQuery;

        protected override void SerializeEntity(JObject entityJsonObject, Entity entity)
        {
            entityJsonObject.Add("id", GetComponent<WorkerData>(entity).id);
            entityJsonObject.Add("level", GetComponent<LevelData>(entity).level);
            var targetData = GetComponent<TargetData>(entity);
            // Written only when a manual target exists; that target entity must have CellPosData.
            if (targetData.manualTarget != Entity.Null)
            {
                entityJsonObject.Add("targetPos", (string)GetComponent<CellPosData>(targetData.manualTarget));
            }
        }

        /// <summary>
        /// Empty override, so the list is not cleared at load start and is emptied only in
        /// OnInitStageWillFinish.
        /// </summary>
        protected override void OnDeserializeStart() { }

        protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData)
        {
            spawnWorkerDataList ??= new();
            // When "targetPos" is absent, the empty string goes through the same conversion
            // instead of being skipped, so every SpawnWorkerData gets a target position.
            var targetPos = (CellPosData)(entityJsonObject.ContainsKey("targetPos") ? entityJsonObject["targetPos"].Value<string>() : "");
            spawnWorkerDataList.Add(new SpawnWorkerData
            {
                row = cellPosData.row,
                col = cellPosData.col,
                id = entityJsonObject["id"].Value<int>(),
                level = entityJsonObject["level"].Value<int>(),
                targetPosition = targetPos.Position,
            });
        }

        private System.Collections.Generic.List<SpawnWorkerData> spawnWorkerDataList;
        public override void OnInitStageWillFinish()
        {
            // Returns early for both a null and an empty list.
            if (!(spawnWorkerDataList?.Count > 0))
            {
                return;
            }
            var entity = GetSingletonEntity<SingletonTag>();
            var spawnWorkerDataBuffer = GetBuffer<SpawnWorkerData>(entity);
            foreach (var spawnWorkerData in spawnWorkerDataList)
            {
                spawnWorkerDataBuffer.Add(spawnWorkerData);
            }
            // Cleared so the same workers are not queued again on a later stage init.
            spawnWorkerDataList.Clear();
        }
    }
}
