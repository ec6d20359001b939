/*
 * Turns a stage's layer config and the player's save into entities, running in the initialization
 * group after InitGridSystem. State moves between the steps through playerData and through the
 * singleton's StageData, BagData and SpawnMineFieldData buffer. The order of the steps matters.
 * Queued mine fields are spawned before saved building progress is applied, so they receive it.
 * Check point states are read before the row bounds are derived from them. StageData is written
 * back once, at the end.
 */
using System.Collections.Generic;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.PathFinding;
using Unity.Entities;
using Unity.Mathematics;
using Fenleno.Data;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(InitGridSystem))]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class InitStageSystem : TorrevanSystem
    {
        /// <summary>
        /// Holds the check points in the order they are placed, and each entity's position in this
        /// list is its CheckPointData.index. The list is cleared on every Init, so indexes restart
        /// at 0.
        /// </summary>
        private readonly List<Entity> checkPointEntityList = new List<Entity>();

        /// <summary>
        /// Places the stage file's entities on the grid InitGridSystem has just built, restores
        /// what the save holds for them, sets the stage bounds and worker slots, then tells the
        /// serializers and the stage init listeners.
        /// </summary>
        public void Init()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            // This is a copy. The new-stage changes, bounds and worker limit made to it below are
            // stored by the single SetComponent near the end of Init.
            StageData stageData = GetComponent<StageData>(singletonEntity);
            var playerData = torrevanWorld.playerData;
            var cfgData = torrevanWorld.cfgData;
            // A new stage starts from its stage file and the initial gold; the saved entities of
            // the previous stage are dropped.
            if (stageData.isEnterNewStage)
            {
                playerData.ClearStorageData();
                stageData.OnEnterNewStage();
                BagData bagData = GetComponent<BagData>(singletonEntity);
                // Gold is reset to the configured starting amount and marked dirty.
                bagData.gold = cfgData.constCfgData.initGold;
                bagData.isCurrencyDirty = true;
                SetComponent(singletonEntity, bagData);
            }

            var spawnMineFieldSystem = World.GetExistingSystem<SpawnMineFieldSystem>();
            var layers = cfgData.stageCfgData.layers;
            checkPointEntityList.Clear();
            // Bottom row first, so check points are indexed in the order they are passed.
            for (int row = 0; row < layers.height; row++)
            {
                for (int col = 0; col < layers.width; col++)
                {
                    // Cells are indexed [row][col]. A cell with no tile produces nothing.
                    CellCfgData cell = layers.cells[row][col];
                    TileCfgData tile = cell.tile;
                    if (tile == null)
                        continue;

                    int2 position = new int2(col, row);
                    // -1 on a new stage, 0 when the save has no entry: a mine missing from the save
                    // was already dug out.
                    BigNumber storedHealth = playerData.GetStoredHealthData(position, stageData.isEnterNewStage);
                    // Only mines are skipped at zero. Other types with 0 in the save are still
                    // placed and start with 0 health.
                    if (tile.EntityType == EntityType.Mine && storedHealth == 0)
                        continue;

                    if (tile.EntityType == EntityType.MineField)
                    {
                        // Mine fields are only queued here. They become entities when
                        // spawnMineFieldSystem.Update runs after the loop.
                        GetBuffer<SpawnMineFieldData>(singletonEntity).Add(new SpawnMineFieldData()
                        {
                            row = row, col = col, width = tile.width, height = tile.height,
                            mineFieldId = tile.id,
                            mineFieldCardAutoLevel = cell.mineFieldCardAutoLevel,
                            isNotPlayBornAnimation = true
                        });
                        continue;
                    }

                    Entity entity = torrevanWorld.entityController.GetEntity(tile.EntityType, tile.id);
                    AddCellDatas(entity, row, col, tile.width, tile.height, true);
                    // The cell's configured level is applied only to entities that carry
                    // LevelData.
                    if (HasComponent<LevelData>(entity))
                        SetComponent(entity, new LevelData() { level = cell.level });
                    // Every placed entity blocks paths by default. Unload points become path
                    // targets, and opened check points are kept out of the path finder.
                    PathFindingEntityType pathFindingEntityType = PathFindingEntityType.Obstacle;
                    switch (tile.EntityType)
                    {
                        case EntityType.Mine:
                            // Health comes from the mine config for the cell's level.
                            // SetHealthData keeps a stored value when it is 0 or more.
                            SetComponent(entity, new MineData() { mineType = cell.mineType });
                            SetComponent(entity, new DeathRewardData() { chestId = cell.chestId });
                            SetHealthData(entity, cfgData.GetMineCfgData(cell.level).health, storedHealth);
                            break;
                        case EntityType.MineWells:
                            MineWellsData mineWellsData = GetComponent<MineWellsData>(entity);
                            mineWellsData.mineWellsId = tile.id;
                            mineWellsData.mineFieldCardAutoLevel = cell.mineFieldCardAutoLevel;
                            // The saved state is applied only when the save has an entry at this
                            // position. Otherwise the component keeps the state it already had.
                            if (playerData.storageMineWellsDatas.TryGetValue(position, out var mineWellsState))
                                mineWellsData.state = mineWellsState;
                            SetComponent(entity, mineWellsData);
                            SetHealthData(entity, cfgData.GetMineWellsData(tile.id, cell.level).health, storedHealth);
                            // An opened well gets its mine field back, without the born animation.
                            if (mineWellsData.state == MineWellsData.State.Open)
                                spawnMineFieldSystem.AppendSpawnMineFieldData(entity, true);
                            break;
                        case EntityType.BaseField:
                            BuildingData buildingData = GetComponent<BuildingData>(entity);
                            buildingData.id = tile.id;
                            // This gold count uses the configured level. RestoreBuildingData
                            // recomputes it for entities in its query that have a save entry.
                            buildingData.goldCount = World.GetExistingSystem<BuildingManuallyUpgradeSystem>().CalculateBuildingGoldCount(EntityType.BaseField, tile.id, cell.level);
                            SetComponent(entity, buildingData);
                            BaseFieldData baseFieldData = GetComponent<BaseFieldData>(entity);
                            baseFieldData.spawnWorkerLevelUpIntervalCount = cfgData.constCfgData.spawnWorkerLevelUpIntervalCount;
                            baseFieldData.maxHoldSpawnWorkerSupplyCount = cfgData.constCfgData.baseFieldMaxHoldSpawnWorkerSupplyCount;
                            SetComponent(entity, baseFieldData);
                            // Timer 0 spawns worker supplies periodically; timer 1 is armed with a
                            // random duration by BaseFieldSpawnRandomSupplySystem.
                            DynamicBuffer<MultiTimerData> multiTimerDatas = EntityManager.AddBuffer<MultiTimerData>(entity);
                            multiTimerDatas.Add(new MultiTimerData() { enabled = true, duration = cfgData.constCfgData.baseFieldPeriodicallySpawnWorkerSupplySeconds });
                            multiTimerDatas.Add(new MultiTimerData());
                            break;
                        case EntityType.CheckPoint:
                        case EntityType.Exit:
                            SetComponent(entity, new DeathRewardData() { chestId = cell.chestId });
                            // Exits share the chest setup with check points but leave the switch
                            // here. They get no check point index and stay obstacles.
                            if (tile.EntityType == EntityType.Exit)
                            {
                                SetHealthData(entity, cfgData.GetExitCfgData(cell.level).health, storedHealth);
                                break;
                            }
                            SetHealthData(entity, cfgData.GetCheckPointCfgData(cell.level).health, storedHealth);
                            CheckPointData checkPointData = GetComponent<CheckPointData>(entity);
                            // The index is the count before adding, so the first check point
                            // placed gets 0 and the second gets 1.
                            checkPointData.index = checkPointEntityList.Count;
                            checkPointEntityList.Add(entity);
                            if (playerData.storageCheckPointDatas.TryGetValue(position, out var checkPointState))
                                checkPointData.state = checkPointState;
                            SetComponent(entity, checkPointData);
                            // An opened check point is passed and no longer holds its cells.
                            if (checkPointData.state == CheckPointData.State.Opened)
                            {
                                PassStageData passStageData = GetComponent<PassStageData>(entity);
                                passStageData.state = PassStageData.State.Passed;
                                SetComponent(entity, passStageData);
                                SetCellDatasEntity(Entity.Null, GetComponent<CellPosData>(entity));
                                // Null skips the path finder block below, so a passed check point
                                // does not block paths.
                                pathFindingEntityType = PathFindingEntityType.Null;
                            }
                            break;
                        case EntityType.UnloadPoint:
                            pathFindingEntityType = PathFindingEntityType.Target;
                            break;
                    }

                    if (pathFindingEntityType != PathFindingEntityType.Null)
                    {
                        // The path entity takes its center and footprint from the entity's
                        // CellPosData.
                        CellPosData cellPosData = GetComponent<CellPosData>(entity);
                        PathFindingEntity pathFindingEntity = torrevanWorld.entityController.GetPathFindingEntity(entity, pathFindingEntityType);
                        pathFindingEntity.SetPosition(cellPosData.Center);
                        pathFindingEntity.SetSize(cellPosData.width, cellPosData.height);
                    }
                    UpdateDisplayer(entity);
                }
            }

            // Mine fields are built now, so the saved buildings below include them.
            spawnMineFieldSystem.Update();
            var buildingProduceSystem = World.GetExistingSystem<BuildingProduceSystem>();
            // This matches only entities with BuildingData, TimerData, LevelData, EntityTypeData
            // and CellPosData. The duration is set first because saved progress is stored as a
            // fraction of it.
            Entities.ForEach((Entity entity, ref BuildingData buildingData, ref TimerData timerData, ref LevelData levelData, in EntityTypeData entityTypeData, in CellPosData cellPosData) =>
            {
                timerData.duration = buildingProduceSystem.GetProduceDuration(entityTypeData.entityType, buildingData.id);
                RestoreBuildingData(entity, ref buildingData, ref timerData, ref levelData, in entityTypeData, in cellPosData);
            }).WithoutBurst().Run();

            // The same bounds PassStageSystem keeps once a marker is passed: the lowest marker not
            // yet passed is the top row, the highest passed one the bottom row.
            GridData gridData = GetComponent<GridData>(singletonEntity);
            // The bounds start as the whole grid. For example, with 30 rows, a passed marker at
            // row 9 and unpassed markers at rows 19 and 29, the bottom becomes 9 and the top
            // becomes 19.
            stageData.currentStageRowTop = gridData.rowCount - 1;
            stageData.currentStageRowBottom = 0;
            Entities.ForEach((ref PassStageData passStageData, in CellPosData cellPosData) =>
            {
                if (passStageData.isNotAffectGridScope)
                    return;
                if (passStageData.state == PassStageData.State.Passed)
                    stageData.currentStageRowBottom = math.max(stageData.currentStageRowBottom, cellPosData.row);
                else
                    stageData.currentStageRowTop = math.min(stageData.currentStageRowTop, cellPosData.row);
            }).WithoutBurst().Run();
            // The worker slot limit comes from the current stage's info config and is flagged
            // dirty.
            stageData.maxWorkerSlotCount = GetCurStageInfoCfgData().workerCountLimit;
            stageData.isWorkerCountLimitDirty = true;
            SetComponent(singletonEntity, stageData);

            // Saved workers are queued first, then the listeners spawn saved supplies and rewards
            // and set up cameras and batching.
            foreach (var system in World.Systems)
            {
                // There are two separate passes, so every serializer's OnInitStageWillFinish runs
                // before any listener's OnInitStageDidFinish. A system that is both a serializer
                // and a listener gets both calls.
                if (system is SerializeEntitySystemBase serializeSystem)
                    serializeSystem.OnInitStageWillFinish();
            }
            foreach (var system in World.Systems)
            {
                if (system is IStageInitStateListener listener)
                    listener.OnInitStageDidFinish();
            }

            // The obstacles are all placed; the path graph is rescanned once.
            torrevanWorld.pathFinder.isDirty = true;
        }

        /// <summary>
        /// For a full health of 100: a stored -1 (new stage) gives 100, a stored 40 gives 40, and a
        /// stored 0 gives 0.
        /// </summary>
        private void SetHealthData(Entity entity, BigNumber fullHealth, BigNumber storedHealth)
        {
            // Saved health comes first; a negative value means nothing was read.
            SetComponent(entity, new HealthData()
            {
                fullHealth = fullHealth,
                currentHealth = storedHealth >= 0 ? storedHealth : fullHealth
            });
        }

        void RestoreBuildingData(
            Entity entity, 
            ref BuildingData buildingData,
            ref TimerData timerData,
            ref LevelData levelData,
            in EntityTypeData entityTypeData,
            in CellPosData cellPosData
            )
        {
            // The save keeps three floats per building position: produce progress as a fraction of
            // the duration, the level, and, for mine fields, the produce state. For example, a
            // duration of 8 and stored progress of 0.25 give an elapsed time of 2.
            if (torrevanWorld.playerData.storageBuildingDatas.TryGetValue(cellPosData.Position, out Unity.Mathematics.float3 storedData))
            {
                timerData.elapsed = storedData[0] * timerData.duration;
                // The cast truncates toward zero, so a stored 3.0 gives level 3.
                levelData.level   = (int)storedData[1];
                if (entityTypeData.entityType == EntityType.MineField)
                {
                    buildingData.produceState = (BuildingData.ProduceState)(int)storedData[2];
                }

                // The gold count is recomputed because the saved level replaces the configured
                // level set in the tile loop.
                buildingData.goldCount = torrevanWorld.world.GetExistingSystem<BuildingManuallyUpgradeSystem>().
                    CalculateBuildingGoldCount(entityTypeData.entityType, buildingData.id, levelData.level, Entity.Null);

                UpdateDisplayer(entity);
            }
        }

        protected override void OnUpdate()
        {
        }
    }
}
