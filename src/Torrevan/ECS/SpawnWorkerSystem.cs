/*
 * Drains the SpawnWorkerData buffer on the singleton entity, last request first, turning each
 * request into a worker on its grid cell. Each worker gets its id and level, attack from that
 * level's worker config, and a stopped attack timer set to the configured attack interval. Its
 * path-finding AI starts disabled, and every spawn asks SpawnGuideSystem for the mining guide.
 */
using Unity.Entities;
using Torrevan.Data.Enum;
using Unity.Transforms;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public class SpawnWorkerSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            GridData gridData = GetSingleton<GridData>();
            DynamicBuffer<SpawnWorkerData> spawnWorkerDatas = EntityManager.GetBuffer<SpawnWorkerData>(singletonEntity);
            while (spawnWorkerDatas.Length > 0)
            {
                int i = spawnWorkerDatas.Length - 1;
                SpawnWorkerData spawnWorkerData = spawnWorkerDatas[i];
                Entity entity = torrevanWorld.entityController.GetEntity(EntityType.Worker, spawnWorkerData.id);
                EntityManager.SetComponentData(entity, new WorkerData() { id = spawnWorkerData.id });
                EntityManager.SetComponentData(entity, new LevelData() { level = spawnWorkerData.level });
                EntityManager.SetComponentData(entity, new AttackData()
                {
                    attack = torrevanWorld.cfgData.GetWorkerCfgData(spawnWorkerData.level).realAttack
                });
                EntityManager.SetComponentData(entity, new TimerData()
                {
                    enabled = false,
                    elapsed = 0,
                    duration = torrevanWorld.cfgData.constCfgData.attackInterval
                });
                //默认手动指定单位原位置有建筑物则单位默认设置锁定目标为这个建筑物
                if (spawnWorkerData.targetPosition.x >= 0 && spawnWorkerData.targetPosition.y >= 0)
                {
                    // Both targetPosition coordinates must be non-negative. A target is set only
                    // if the cell holds an entity with HealthData; otherwise manualTarget keeps
                    // its current value.
                    CellData targetCellData = GetCellData(spawnWorkerData.targetPosition);
                    if (!targetCellData.IsEmpty() && EntityManager.HasComponent<HealthData>(targetCellData.entity))
                    {
                        var targetData = GetComponent<TargetData>(entity);
                        targetData.manualTarget = targetCellData.entity;
                        EntityManager.SetComponentData(entity, targetData);
                    }
                }
                CellData cell = gridData.GetCellData(EntityManager,spawnWorkerData.row, spawnWorkerData.col);
                // The worker occupies the cell at the request's row and col, independent of
                // targetPosition.
                AddCellData(entity, cell, true);
                UpdateDisplayer(entity);
                ((Torrevan.PathFinding.PathFindingAI)torrevanWorld.entityController.GetPathFindingEntity(entity,Torrevan.PathFinding.PathFindingEntityType.AI)).SetEnabled(false);
                //创建第一次出兵引导
                torrevanWorld.world.GetExistingSystem<SpawnGuideSystem>().CreateGuide(GuideType.MiningGuide,false,entity);

                //刷新
                spawnWorkerDatas = EntityManager.GetBuffer<SpawnWorkerData>(torrevanWorld.singletonEntity);
                // CreateGuide skips a type already in the guide buffer, so only the first spawned
                // worker is recorded for the mining guide. The buffer is then fetched again
                // because structural changes above would invalidate the old handle.
                spawnWorkerDatas.RemoveAt(i);
            }
        }
    }
}
