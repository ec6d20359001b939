/*
 * Turns queued SpawnMineFieldData requests into live mine field entities. AppendSpawnMineFieldData
 * queues a request holding an opened well's cell footprint and ids on the singleton's buffer, and
 * OnUpdate drains that buffer. For each request, OnUpdate resets the field's timer, level and
 * building state, and occupies its cells. It then places and sizes its path-finding obstacle and
 * refreshes its display.
 */
using Unity.Entities;
using Torrevan.Data.Enum;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Collections;
using Torrevan.PathFinding;
using Torrevan.Data.Config;

namespace Torrevan.ECS
{
    public class SpawnMineFieldSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            StageData stageData = GetComponent<StageData>(singletonEntity);
            var buffer = EntityManager.GetBuffer<SpawnMineFieldData>(singletonEntity);
            // Requests are taken from the end of the buffer, so the latest queued one is spawned
            // first, and the loop runs until the buffer is empty.
            while (buffer.Length > 0)
            {
                int i = buffer.Length - 1;
                var spawnMineFieldData = buffer[i];
                Entity entity = torrevanWorld.entityController.GetEntity(EntityType.MineField, spawnMineFieldData.mineFieldId);
                //保存播放出生动画标记
                MineFieldData mineFieldData = GetComponent<MineFieldData>(entity);
                // The request stores the negated flag, so its default false means the born
                // animation plays.
                mineFieldData.playBornAnimFlag = !spawnMineFieldData.isNotPlayBornAnimation;
                EntityManager.SetComponentData(entity, mineFieldData);
                var entityTypeData = GetComponent<EntityTypeData>(entity);
                EntityManager.SetComponentData(entity, new TimerData());
                EntityManager.SetComponentData(entity, new LevelData() { level = 1 });
                // produceState starts at Born with no reward and an Idle manual-upgrade state.
                // goldCount comes from BuildingManuallyUpgradeSystem for this entity type and id
                // at level 1, matching the level just set.
                EntityManager.SetComponentData(entity, new BuildingData()
                {
                    id = spawnMineFieldData.mineFieldId,
                    produceState = BuildingData.ProduceState.Born,
                    rewardState = BuildingData.RewardState.NoReward,
                    manualUpgradeBuildingState = BuildingData.ManualUpgradeBuildingState.Idle,
                    goldCount = torrevanWorld.world.GetExistingSystem<BuildingManuallyUpgradeSystem>().CalculateBuildingGoldCount(entityTypeData.entityType,spawnMineFieldData.mineFieldId,1,default),
                    mineFieldCardAutoLevel=spawnMineFieldData.mineFieldCardAutoLevel,
                });
                // Occupies the width-by-height footprint from row and col. The obstacle below is
                // centred on the entity's CellPosData and given the same width and height,
                // matching that footprint.
                AddCellDatas(entity, spawnMineFieldData.row, spawnMineFieldData.col, spawnMineFieldData.width, spawnMineFieldData.height, true);
                PathFindingEntity obstacle = torrevanWorld.entityController.GetPathFindingEntity(entity, PathFindingEntityType.Obstacle);
                obstacle.SetPosition(GetComponent<CellPosData>(entity).Center);
                obstacle.SetSize(spawnMineFieldData.width, spawnMineFieldData.height);
                UpdateDisplayer(entity);
                //刷新
                buffer = EntityManager.GetBuffer<SpawnMineFieldData>(singletonEntity);
                // The buffer is fetched again before removal, because any structural change made
                // by the calls above would invalidate the earlier DynamicBuffer handle.
                buffer.RemoveAt(i);
            }
        }

        /// <summary>
        /// Queues the mine field an opened mine well turns into, on the well's own cells.
        /// </summary>
        public void AppendSpawnMineFieldData(Entity mineWellsEntity, bool isNotPlayBornAnimation)
        {
            var mineWellsData = GetComponent<MineWellsData>(mineWellsEntity);
            var cellPosData = GetComponent<CellPosData>(mineWellsEntity);
            // The field reuses the well's id and card auto level. Nothing spawns until this
            // system's next OnUpdate drains the buffer.
            GetBuffer<SpawnMineFieldData>(GetSingletonEntity<SingletonTag>()).Add(new SpawnMineFieldData()
            {
                row = cellPosData.row,
                col = cellPosData.col,
                width = cellPosData.width,
                height = cellPosData.height,
                mineFieldId = mineWellsData.mineWellsId,
                mineFieldCardAutoLevel = mineWellsData.mineFieldCardAutoLevel,
                isNotPlayBornAnimation = isNotPlayBornAnimation
            });
        }
    }
}
