/*
 * Each frame, every entity with a timer, a target, a cell position and an attack collects the four
 * grid neighbours it may mine, ranks them with WaitAttackSort, aims at the first living one and,
 * when its timer has fired, spends the accumulated attack on those neighbours in ranked order. A
 * second pass over every health-bearing entity then either stores the combined per-interval damage
 * aimed at a living one, or handles a dead one: it clears all references to it, spawns a mine
 * reward and recycles the mine, or opens a mine well. The waitAttack and mineHealths fields are
 * shared scratch between the first pass and WaitAttackSort and must stay paired slot by slot.
 * targetDataEntities is filled just before the second pass and read by SetMineDamage, and it is
 * disposed when that pass ends.
 */
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Fenleno.Data;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(InitStageSystem))]
    public class MiningSystem : TorrevanSystem
    {
        /// <summary>
        /// Four neighbour slots, filled in the order above, below, left, right, then reordered into
        /// attack priority; reused for every miner, so the lambda touches managed state and runs
        /// WithoutBurst on the main thread.
        /// </summary>
        private readonly Entity[] waitAttack = new Entity[] { Entity.Null, Entity.Null, Entity.Null, Entity.Null };
        /// <summary>
        /// Health of the entity in the matching waitAttack slot, or -1 when the slot is empty or
        /// has no HealthData.
        /// </summary>
        private readonly BigNumber[] mineHealths = new BigNumber[4];
        private readonly HashSet<Entity> mineDamage = new HashSet<Entity>();

        private EntityQuery entityHealthDataQuery;
        private EntityQuery entityTargetDataQuery;

        /// <summary>
        /// Temp snapshot of all TargetData holders, valid only inside the using block in OnUpdate;
        /// SetMineDamage also reads it.
        /// </summary>
        private NativeArray<Entity> targetDataEntities;

        /// <summary>
        /// Supplies the automatic gold speed that scales gold rewards from mines.
        /// </summary>
        private BuildingProduceSystem buildingProduceSystem;

        protected override void OnCreate()
        {
            base.OnCreate();

            entityHealthDataQuery = GetEntityQuery(typeof(HealthData));
            entityTargetDataQuery = GetEntityQuery(typeof(TargetData));

            buildingProduceSystem = World.GetExistingSystem<BuildingProduceSystem>();
        }

        protected override void OnUpdate()
        {
            StageData stageData = GetSingleton<StageData>();

            Entities.WithAll<TimerData, TargetData, CellPosData, AttackData>().WithoutBurst().ForEach((Entity entity, ref TimerData timerData, ref TargetData targetData, in CellPosData cell, in AttackData attackData) =>
            {
                if (!cell.IsValid)
                    return;

                // The miner is skipped unless the grid cell at its position refers back to it, so
                // stale or moved positions do not mine.
                if (GetCellData(cell.row, cell.col).entity != entity)
                    return;

                var grid = GetBuffer<CellData>(GetSingletonEntity<GridData>());
                var gridData = GetSingleton<GridData>();

                waitAttack[0] = GetWaitAttack(cell.row - 1, cell.col, grid, gridData);
                waitAttack[1] = GetWaitAttack(cell.row + 1, cell.col, grid, gridData);
                waitAttack[2] = GetWaitAttack(cell.row, cell.col - 1, grid, gridData);
                waitAttack[3] = GetWaitAttack(cell.row, cell.col + 1, grid, gridData);

                // After sorting, slot 0 holds the preferred target: a live manual target first,
                // otherwise the living neighbour with the least health.
                WaitAttackSort(waitAttack, targetData);

                // The sort moves slots without positive health toward the end, so slot 0 is
                // positive only when at least one neighbour is alive; only then does the timer
                // run.
                if (mineHealths[0] > 0)
                {
                    targetData.mineTarget = waitAttack[0];
                    timerData.Enable();

                    // Finding any mineable neighbour marks the mining guide as finished.
                    World.GetExistingSystem<SpawnGuideSystem>().SetGuideFinished(GuideType.MiningGuide);
                }
                else
                {
                    targetData.mineTarget = Entity.Null;
                    timerData.Disable();
                }

                // Damage scales with the number of timer ticks counted. Example: 2 ticks at attack
                // 10 give 20; neighbours with 15 and 30 health become 0 and 25, carrying the 5
                // left over, and mineTarget ends on the second one.
                if (timerData.TimeUpCount > 0)
                {
                    var damage = timerData.TimeUpCount * attackData.attack;
                    for (int i = 0; i < waitAttack.Length; i++)
                    {
                        if (waitAttack[i] == Entity.Null)
                            continue;

                        if (!entityHealthDataQuery.Matches(waitAttack[i]))
                            continue;

                        var health = GetComponent<HealthData>(waitAttack[i]).currentHealth;
                        if (health <= 0)
                            continue;

                        if (health < damage)
                        {
                            damage = damage - health;
                            health = 0;
                        }
                        else
                        {
                            health = health - damage;
                            damage = 0;
                        }

                        // The component is read again so that only currentHealth changes and its
                        // other fields are kept.
                        var healthData = GetComponent<HealthData>(waitAttack[i]);
                        healthData.currentHealth = health;
                        SetComponent(waitAttack[i], healthData);

                        // A kill clears both the mine target and a matching manual target; a
                        // survivor becomes the mine target.
                        if (health <= 0)
                        {
                            targetData.mineTarget = Entity.Null;
                            if (targetData.manualTarget == waitAttack[i])
                            {
                                targetData.manualTarget = Entity.Null;
                            }
                        }
                        else
                        {
                            targetData.mineTarget = waitAttack[i];
                        }

                        if (damage <= 0)
                            break;

                        // With a single tick, leftover damage does not spill onto the next
                        // neighbour, and only the first living slot is hit.
                        if (timerData.TimeUpCount == 1)
                            break;
                    }

                    timerData.Reclock(0);
                }
            }).Run();

            // Taken before the health pass so every dead entity can be cleared from every
            // targeter.
            targetDataEntities = entityTargetDataQuery.ToEntityArray(Allocator.Temp);
            using (targetDataEntities)
            {
                Entities
                    .WithoutBurst()
                    .ForEach((Entity entity, in HealthData healthData) =>
                    {
                        // Living entities only get their incoming damage recorded; everything
                        // after this handles death.
                        if (healthData.currentHealth > 0)
                        {
                            SetMineDamage(entity);
                            return;
                        }

                        // A dead mine spends one frame in Dying before it is cleaned up; it moves
                        // Idle to Dying and returns, and on a later frame Dying moves to Dead and
                        // the code falls through to cleanup.
                        if (GetEntityType(entity) == EntityType.Mine)
                        {
                            MineData mineData = GetComponent<MineData>(entity);

                            if (mineData.state == MineData.State.Idle)
                            {
                                mineData.state = MineData.State.Dying;
                                SetComponent(entity, mineData);
                                return;
                            }

                            if (mineData.state == MineData.State.Dying)
                            {
                                mineData.state = MineData.State.Dead;
                                SetComponent(entity, mineData);
                            }
                        }

                        // Clears every targeter's reference to the dead entity so nobody keeps
                        // aiming at it; a component is written back only when something changed.
                        foreach (var targetDataEntity in targetDataEntities)
                        {
                            TargetData targetData = GetComponent<TargetData>(targetDataEntity);
                            bool changed = false;

                            if (targetData.manualTarget == entity)
                            {
                                targetData.manualTarget = Entity.Null;
                                changed = true;
                            }

                            if (targetData.mineTarget == entity)
                            {
                                targetData.mineTarget = Entity.Null;
                                changed = true;
                            }

                            if (changed)
                                SetComponent(targetDataEntity, targetData);
                        }

                        switch (GetEntityType(entity))
                        {
                            case EntityType.Mine:
                                // The reward is appended to the singleton's buffer before the mine
                                // is recycled, because CalculateMineReward reads the mine's
                                // components.
                                Entity singletonEntity = GetSingletonEntity<SingletonTag>();
                                var spawnRewardDatas = GetBuffer<SpawnRewardData>(singletonEntity);

                                CalculateMineReward(entity, out var spawnRewardData);
                                // StageData is read again after CalculateMineReward, because that
                                // method saves new counters with SetSingleton; the copy read at
                                // the top of OnUpdate would overwrite them.
                                stageData = GetComponent<StageData>(singletonEntity);
                                spawnRewardDatas.Add(spawnRewardData);
                                torrevanWorld.entityController.RecycleEntity(entity);

                                if (spawnRewardData.itemType == ItemType.Chest)
                                {
                                    stageData.mineSpawnChestCount++;
                                    SetComponent(singletonEntity, stageData);
                                    DataReport.ReportMgr.ReportDropChest(stageData.id, stageData.mineSpawnChestCount);
                                }

                                break;
                            case EntityType.MineWells:
                                // A mine well changes only from Idle to ReadyToOpen, and its
                                // display is refreshed once on that change.
                                MineWellsData mineWellsData = GetComponent<MineWellsData>(entity);
                                if (mineWellsData.state == MineWellsData.State.Idle)
                                {
                                    mineWellsData.state = MineWellsData.State.ReadyToOpen;
                                    SetComponent(entity, mineWellsData);

                                    UpdateDisplayer(entity);
                                }
                                break;

                            default:
                                break;
                        }
                    })
                    .Run();
            }
        }

        /// <summary>
        /// Returns the entity at a cell if it can be mined, otherwise Entity.Null: when the cell is
        /// outside the grid, empty, holds no HealthData, or holds an entity whose MineRangeData
        /// rejects this cell.
        /// </summary>
        private Entity GetWaitAttack(int row, int col, DynamicBuffer<CellData> buffer, GridData gridData)
        {
            if (row < 0 || row >= gridData.rowCount)
                return Entity.Null;

            if (col < 0 || col >= gridData.columnCount)
                return Entity.Null;

            var cellData = gridData.GetCellData(buffer, row, col);

            if (cellData.IsEmpty())
                return Entity.Null;

            if (!HasComponent<HealthData>(cellData.entity))
                return Entity.Null;

            if (HasComponent<MineRangeData>(cellData.entity))
            {
                var mineRangeData = GetComponent<MineRangeData>(cellData.entity);
                var cellPosData = GetComponent<CellPosData>(cellData.entity);

                if (!mineRangeData.IsMineable(cellData, cellPosData))
                    return Entity.Null;
            }

            return cellData.entity;
        }

        /// <summary>
        /// Bubble sort over the four slots keyed on current health. Example with no manual target:
        /// healths [50, -1, 20, 80] become [20, 50, 80, -1], because the empty slot is pushed back
        /// and the smaller living health moves ahead.
        /// </summary>
        private void WaitAttackSort(Entity[] entities, TargetData targetData)
        {
            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] != Entity.Null && entityHealthDataQuery.Matches(entities[i]))
                {
                    // Health is read once per call, so the sort works on values from before this
                    // frame's damage.
                    mineHealths[i] = GetComponent<HealthData>(entities[i]).currentHealth;
                }
                else
                {
                    mineHealths[i] = -1;
                }
            }

            for (int i = 0; i < entities.Length; i++)
            {
                for (int j = 0; j < entities.Length - i - 1; j++)
                {
                    if (targetData.manualTarget != Entity.Null && entities[j] == targetData.manualTarget && mineHealths[j] > 0)
                        continue;

                    // Swap forward when the current slot is dead or empty, or when the next slot
                    // is alive with less health, or when the next slot is the live manual target.
                    // The check above keeps a live manual target from ever being moved back.
                    if (mineHealths[j] <= 0 || (mineHealths[j] > mineHealths[j + 1] && mineHealths[j + 1] > 0) || targetData.manualTarget != Entity.Null && entities[j + 1] == targetData.manualTarget && mineHealths[j + 1] > 0)
                    {
                        (mineHealths[j], mineHealths[j + 1]) = (mineHealths[j + 1], mineHealths[j]);
                        (entities[j], entities[j + 1]) = (entities[j + 1], entities[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Sums the attack of every targeter whose mineTarget is this entity and divides it by the
        /// configured attack interval. Example: attacks of 10 and 30 with an interval of 2 store
        /// 20. The value is written only when the sum is not zero.
        /// </summary>
        private void SetMineDamage(Entity entity)
        {
            BigNumber totalAttck = 0;
            for (int i = 0; i < targetDataEntities.Length; i++)
            {
                var targetData = GetComponent<TargetData>(targetDataEntities[i]);
                if (targetData.mineTarget != Entity.Null
                    && targetData.mineTarget == entity)
                {
                    totalAttck += GetComponent<AttackData>(targetDataEntities[i]).attack;
                }
            }
            if (totalAttck != 0)
            {
                var healthData = GetComponent<HealthData>(entity);
                healthData.damage = totalAttck / (BigNumber)torrevanWorld.cfgData.constCfgData.attackInterval;
                SetComponent(entity, healthData);
            }
        }

        /// <summary>
        /// Builds the reward for a dead mine at its cell. The item comes from the mine type's
        /// reward config, or from the chest id on the entity when that item is a chest. Normal
        /// mines can then be upgraded to a stage chest or switched to tech, and currency rewards
        /// get a count.
        /// </summary>
        private void CalculateMineReward(Entity entity, out SpawnRewardData spawnRewardData)
        {
            LevelData levelData = GetComponent<LevelData>(entity);
            MineData mineData = GetComponent<MineData>(entity);
            CellData cellData = GetCellData(entity);

            StageData stageData = GetSingleton<StageData>();
            var stageCfg = torrevanWorld.cfgData.GetStageInfoCfgData(torrevanWorld.themeType, stageData.id);

            var mineRewardCfgData = torrevanWorld.cfgData.GetMineRewardCfgData(mineData.mineType);

            spawnRewardData = new SpawnRewardData()
            {
                itemType = mineRewardCfgData.itemType
            };

            if (mineRewardCfgData.itemType == ItemType.Chest)
            {
                DeathRewardData deathRewardData = GetComponent<DeathRewardData>(entity);
                spawnRewardData.itemId = deathRewardData.chestId;
            }
            else
                spawnRewardData.itemId = mineRewardCfgData.itemId;

            spawnRewardData.row = cellData.row;
            spawnRewardData.col = cellData.col;
            spawnRewardData.rewardId = mineRewardCfgData.rewardId;

            // Normal mine deaths count toward the stage's chest milestones. Example: with
            // mineCountChestList [5, 8], the 5th death yields chestIDList[0] and resets the death
            // count, and the next chest needs 8 more deaths.
            if (mineRewardCfgData.IsNormal())
            {
                stageData.mineNormalDeadCount++;

                if (stageData.mineNormalChestCount < stageCfg.mineCountChestList.Count &&
                    stageData.mineNormalDeadCount == stageCfg.mineCountChestList[stageData.mineNormalChestCount])
                {
                    spawnRewardData.itemType = ItemType.Chest;
                    spawnRewardData.itemId = stageCfg.chestIDList[stageData.mineNormalChestCount];
                    spawnRewardData.rewardId = torrevanWorld.cfgData.GetChestCfgData(spawnRewardData.itemId).rewardId;
                    stageData.mineNormalChestCount++;
                    stageData.mineNormalDeadCount = 0;
                }
                else
                {
                    // The probability is turned into a whole percent by truncation;
                    // Random.Range(1, 101) returns 1 to 100, so a value of 0.3 gives 30 winning
                    // values out of 100.
                    int percent = (int)(torrevanWorld.cfgData.constCfgData.mineTechProbability * 100);
                    int rand = UnityEngine.Random.Range(1, 101);
                    if (rand <= percent)
                    {
                        spawnRewardData.itemId = ItemID.CURRENCY_TECH;
                    }
                }
                // The counters must be saved here, because stageData is a local copy of the
                // singleton.
                SetSingleton(stageData);
            }

            // Only currency rewards carry a count; chests and other items keep their id and reward
            // id.
            if (spawnRewardData.itemType != ItemType.Currency)
                return;

            switch (spawnRewardData.itemId)
            {
                case ItemID.CURRENCY_GOLD:
                    {
                        var coefficient = torrevanWorld.cfgData.constCfgData.mineGoldCoefficient;
                        var buff = 1 + GetBuffEffectData(BuffType.MineGold).value;
                        var goldSpeed = buildingProduceSystem.GetAutoGoldSpeed();
                        // Example: coefficient 2, level 3, a buff value of 0.5 and gold speed 10
                        // give 2 × 4 × 1.5 × 10 = 120.
                        spawnRewardData.count = coefficient * (1 + levelData.level) * buff * goldSpeed;
                    }
                    break;
                case ItemID.CURRENCY_TECH:
                    {
                        int mineBaseNumber = 0;
                        float coefficient = 1;
                        switch (mineRewardCfgData.mineType)
                        {
                            case MineType.SmallTech:
                                mineBaseNumber = torrevanWorld.cfgData.constCfgData.smallTechMineBaseNum;
                                coefficient = torrevanWorld.cfgData.constCfgData.smallTechMineCoefficient;
                                break;
                            case MineType.BigTech:
                                mineBaseNumber = torrevanWorld.cfgData.constCfgData.bigTechMineBaseNum;
                                coefficient = torrevanWorld.cfgData.constCfgData.bigTechMineCoefficient;
                                break;
                            // Normal mines that rolled tech keep a base of 0 and a coefficient of
                            // 1.
                            case MineType.Norma:
                                break;
                        }

                        var stageBaseNumber = torrevanWorld.cfgData.GetStageInfoCfgData(torrevanWorld.themeType, stageData.id).techBaseCount;
                        float originNum = stageBaseNumber * levelData.level * coefficient;
                        originNum += mineBaseNumber;
                        // Random.Range(0, 21) returns 0 to 20, so the count is 100% to 120% of the
                        // base. Example: a stage base of 4, level 5 and coefficient 1.5 give 30,
                        // plus a mine base of 10 makes 40; a ratio of 10 rounds to 44.
                        int ratio = UnityEngine.Random.Range(0, 21);

                        spawnRewardData.count = Mathf.Round(originNum * (ratio + 100) / 100f);
                        // Tech rewards always use the tech reward id, replacing any id taken from
                        // the config.
                        spawnRewardData.rewardId = EntityID.REWARD_TECH;
                    }
                    break;

            }
        }
    }
}
