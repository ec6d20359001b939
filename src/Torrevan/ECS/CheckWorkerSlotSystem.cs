/*
 * Recomputes the worker counters on the StageData singleton each frame. It counts three things:
 * worker entities plus those still queued in the singleton's SpawnWorkerData buffer,
 * worker-content supplies not in the Opening state, and queued SpawnSupplyData entries with worker
 * content. StageData is written back only when one of the three differs, and then
 * isWorkerCountLimitDirty is raised; ClearDirtyStateSystem resets that flag.
 */
namespace Torrevan.ECS
{
    using Data.Enum;
    using Unity.Entities;

    /// <summary>
    /// Ordered after the spawn and supply-opening systems, so the counts reflect what those systems
    /// changed this frame.
    /// </summary>
    [UpdateAfter(typeof(SpawnWorkerSystem))]
    [UpdateAfter(typeof(OpenSupplySystem))]
    public class CheckWorkerSlotSystem : TorrevanSystem
    {
        EntityQuery workerEntityQuery;
        EntityQuery supplyEntityQuery;

        protected override void OnCreate()
        {
            base.OnCreate();

            // Read-only queries are built once and reused every update.
            workerEntityQuery = GetEntityQuery(ComponentType.ReadOnly<WorkerData>());
            supplyEntityQuery = GetEntityQuery(ComponentType.ReadOnly<SupplyData>());
        }

        protected override void OnUpdate()
        {
            UpdateWorkerSlotData();
        }

        public void UpdateWorkerSlotData()
        {
            Entity     singletonEntity = GetSingletonEntity<SingletonTag>();
            StageData stageData       = GetSingleton<StageData>();
            // Example: 3 worker entities and 2 queued spawn entries give 5, so queued workers
            // already count toward the total.
            int includeSpawningWorkerCount = workerEntityQuery.CalculateEntityCount() + GetBuffer<SpawnWorkerData>(singletonEntity).Length;
            int workerSupplyCount = 0;
            // Temp allocation, disposed at the end of the method by the using declaration.
            using var supplyDataNativeArr = supplyEntityQuery.ToComponentDataArray<SupplyData>(Unity.Collections.Allocator.Temp);
            foreach (var supplyData in supplyDataNativeArr)
            {
                // Supplies in the Opening state are left out of workerSupplyCount.
                if (supplyData.contentEntityType == EntityType.Worker && supplyData.state != SupplyData.State.Opening)
                    workerSupplyCount++;
            }

            int spawningWorkerSupplyCount = 0;
            var spawnSupplyDataBuffer     = GetBuffer<SpawnSupplyData>(singletonEntity);
            for (int i = 0; i < spawnSupplyDataBuffer.Length; i++)
            {
                if (spawnSupplyDataBuffer[i].contentEntityType == EntityType.Worker)
                    spawningWorkerSupplyCount++;
            }

            // Comparing first raises the dirty flag only on a real change; stageData is a local
            // copy, so SetSingletonComponent is needed to persist it.
            if (stageData.workerCount != includeSpawningWorkerCount || stageData.workerSupplyCount != workerSupplyCount || stageData.spawningWorkerSupplyCount != spawningWorkerSupplyCount)
            {
                stageData.workerCount                = includeSpawningWorkerCount;
                stageData.workerSupplyCount          = workerSupplyCount;
                stageData.spawningWorkerSupplyCount  = spawningWorkerSupplyCount;
                stageData.isWorkerCountLimitDirty    = true;
                SetSingletonComponent(stageData);
            }
        }
    }
}
