/*
 * Tests the stage rules against the booted game world through the statically imported GameBoot
 * helpers. Each test calls Start for a fresh world and writes component data directly to put
 * entities in the state a player or system would. It then advances frames or game seconds so the
 * systems act, and asserts on components, singletons, config values and gold. The save test passes
 * one temporary data directory to Start twice, with a quit between, so the second world loads what
 * the first wrote.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.Data;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using UnityEngine;
using Xunit;
using static Torrevan.Tests.GameBoot;

namespace Torrevan.Tests
{
    /// <summary>The stage rules, played in the world the game boots into (first stage, fresh save).</summary>
    public class StageRulesTests
    {
        /// <summary>What the workers' digging ends in.</summary>
        static void DigOut(Entity e)
        {
            // Health is set to zero and written back with Set. The frame after it lets the systems
            // react, so callers see the entity's next state at once.
            var health = Get<HealthData>(e);
            health.currentHealth = 0;
            Set(e, health);
            Frames(1);
        }

        [Fact]
        public void StageFilePlacesItsEntities()
        {
            // Every non-empty cell of the stage config's layers must hold an entity of its tile's
            // type, and mines must start at the health configured for the cell's level.
            var w = Start();
            var layers = w.cfgData.stageCfgData.layers;
            var expected = new Dictionary<EntityType, int>();
            for (int row = 0; row < layers.height; row++)
                for (int col = 0; col < layers.width; col++)
                {
                    var cell = layers.cells[row][col];
                    if (cell.tile == null) continue;
                    // GetValueOrDefault gives 0 on a type's first cell, so the first mine makes
                    // the Mine count 1.
                    expected[cell.tile.EntityType] = expected.GetValueOrDefault(cell.tile.EntityType) + 1;
                    Entity e = Cell(row, col).entity;
                    Assert.Equal(cell.tile.EntityType, Get<EntityTypeData>(e).entityType);
                    if (cell.tile.EntityType == EntityType.Mine)
                        Assert.Equal(w.cfgData.GetMineCfgData(cell.level).health, Get<HealthData>(e).currentHealth);
                }

            // Entities of types no tile names are left out, so only the stage's own kinds are
            // compared.
            var placed = All<EntityTypeData>().Select(e => Get<EntityTypeData>(e).entityType).Where(expected.ContainsKey)
                .GroupBy(t => t).ToDictionary(g => g.Key, g => g.Count());
            // Both sides are ordered by type because dictionary order is not defined. Equal
            // sequences mean each type was placed exactly as often as the layers list it.
            Assert.Equal(expected.OrderBy(p => p.Key), placed.OrderBy(p => p.Key));
            // The worker slot count comes from stage 0 of the booted theme, the stage a fresh save
            // starts on.
            Assert.Equal(w.cfgData.GetStageInfoCfgData(w.themeType, 0).workerCountLimit, w.GetSingleton<StageData>().maxWorkerSlotCount);
        }

        [Fact]
        public void RelaunchPlacesTheStageFromTheSave()
        {
            // A new temporary directory gives a save that starts empty and stays on disk between
            // the two Start calls.
            var data = System.IO.Directory.CreateTempSubdirectory("torrevan-test-").FullName;
            Start(data);
            // A dug-out mine, a hit one, the check point opened after the mine wells below it.
            Entity[] mines = All<MineData>();
            // Positions are taken before anything changes, because the dug mine and the opened
            // cells lose their entities. After the relaunch, checks go by these positions.
            CellPosData dug = Get<CellPosData>(mines[0]), hit = Get<CellPosData>(mines[1]), cp = Get<CellPosData>(All<CheckPointData>()[0]);
            var health = Get<HealthData>(mines[1]);
            health.currentHealth = health.fullHealth * 0.5;
            Set(mines[1], health);
            DigOut(mines[0]);
            // Only wells at or below the check point's row are opened.
            var wells = All<MineWellsData>().Where(e => Get<CellPosData>(e).row <= cp.row).Select(e => Get<CellPosData>(e)).ToArray();
            foreach (var well in wells)
            {
                // Each well is dug out and then clicked, which turns it into a mine field in the
                // same cell.
                DigOut(Cell(well.row, well.col).entity);
                Click(Cell(well.row, well.col).entity);
            }
            DigOut(Cell(cp.row, cp.col).entity);
            Click(Cell(cp.row, cp.col).entity);
            FramesUntil(() => Cell(cp.row, cp.col).IsEmpty(), "the check point open");
            // The extra frames run before the quit, with the check point already open.
            Frames(5);

            StandIn.Engine.Quit();
            Start(data);
            Assert.DoesNotContain(All<MineData>(), e => Get<CellPosData>(e).Position.Equals(dug.Position));
            // health still holds the half value written before the quit, so the hit mine must come
            // back with that exact current health.
            Assert.Equal(health.currentHealth, Get<HealthData>(Cell(hit.row, hit.col).entity).currentHealth);
            Assert.All(wells, well => Assert.Equal(EntityType.MineField, Get<EntityTypeData>(Cell(well.row, well.col).entity).entityType));
            Assert.True(Cell(cp.row, cp.col).IsEmpty());
        }

        [Fact]
        public void TwoWorkersOfALevelMergeIntoOneOfTheNext()
        {
            var w = Start();
            var cells = EmptyCells().Take(2).ToArray();
            Entity to = SpawnWorker(cells[0], 1), from = SpawnWorker(cells[1], 1);
            var unload = Get<UnloadData>(to);
            // to is one short of full and from carries 2, so the merged stock would be maxStock +
            // 1. The same struct copy, with its stock set to 2, is then written to from.
            unload.curStock = unload.maxStock - 1;
            Set(to, unload);
            unload.curStock = 2;
            Set(from, unload);

            // What DragWorkerSystem writes when one is dropped on the other.
            Set(from, new MergeData { state = MergeData.State.MergeFrom, mergeTarget = to });
            Set(to, new MergeData { state = MergeData.State.MergeTo, mergeTarget = from });
            Frames(2);

            Assert.Equal(2, Get<LevelData>(to).level);
            Assert.Equal(w.cfgData.GetWorkerCfgData(2).realAttack, Get<AttackData>(to).attack);
            // Stock is capped at maxStock: with maxStock 10, 9 + 2 comes out as 10, not 11.
            Assert.Equal(unload.maxStock, Get<UnloadData>(to).curStock);
            Assert.Equal(MergeData.State.Idle, Get<MergeData>(to).state);
            Assert.False(w.entityManager.Exists(from));
            Assert.True(Cell(cells[1].row, cells[1].col).IsEmpty());
            // Its path agent went with it, out of the displayer sets too.
            Assert.DoesNotContain(w.entityController.displayerSetDict[EntityType.PathFindingEntity], d => !d);
            // The merge effect shows the new level, then goes once its clip is over.
            var effect = Object.FindObjectOfType<Torrevan.Display.MergeEffectDisplayer>();
            Seconds(effect.endDuration);
            Assert.False(effect.gameObject.activeSelf);
        }

        [Fact]
        public void ExitLaunchedWithItsTimerPassesTheStage()
        {
            var w = Start();
            Entity exit = All<ExitData>().Single();
            DigOut(exit);
            // Zero health only makes the exit Ready; the launch waits for a click.
            Assert.Equal(ExitData.State.Ready, Get<ExitData>(exit).state);

            // Every mine well open, as the launch needs (WorldPlayTests taps the refusal).
            foreach (var well in All<MineWellsData>())
            {
                var open = Get<MineWellsData>(well);
                open.state = MineWellsData.State.Open;
                Set(well, open);
            }
            // A worker waits to unload, every unload point taken, when the exit launches.
            Entity waiting = SpawnWorker(EmptyCells().First(), 1);
            foreach (var point in All<UnloadPointData>())
                Set(point, new UnloadPointData { unloadingEntity = waiting });
            var unload = Get<UnloadData>(waiting);
            unload.curStock = unload.maxStock;
            unload.targetState = UnloadData.State.WaitForUnload;
            Set(waiting, unload);
            Frames(1);
            Assert.Equal(UnloadData.State.WaitForUnload, Get<UnloadData>(waiting).state);
            Click(exit);
            Frames(1);
            float launch = Get<ExitData>(exit).launchDuration;
            // Half the launch time counted in frames: for example, a 2 s launch at a 0.02 s frame
            // step gives 50 frames.
            Frames((int)(launch / StandIn.Settings.FrameStep / 2)); // half its launch time
            Assert.Equal(ExitData.State.Launching, Get<ExitData>(exit).state);
            Assert.Equal(StageData.StageState.Passing, w.GetSingleton<StageData>().State);
            Seconds(launch / 2);
            // After the other half, up to 300 frames are allowed for stage 1 to begin in its
            // NotPassed state.
            FramesUntil(() => w.GetSingleton<StageData>().id == 1 && w.GetSingleton<StageData>().State == StageData.StageState.NotPassed, "the next stage", 300);
            Assert.Equal(w.cfgData.GetStageInfoCfgData(w.themeType, 1).workerCountLimit, w.GetSingleton<StageData>().maxWorkerSlotCount);

            // On the next stage a worker with a full stock is not held up by the one gone: it unloads.
            Entity worker = SpawnWorker(EmptyCells().First(), 1);
            // The new worker gets the full-stock waiting data. It reaches Unloading only if the
            // points no longer hold the worker that went with the old stage.
            Set(worker, unload);
            var gold = Gold;
            FramesUntil(() => Get<UnloadData>(worker).state == UnloadData.State.Unloading, "the unloading", 600);
            Assert.True(Gold > gold);
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception:"));
        }

        [Fact]
        public void OpenedCrateGoesAwayAfterItsTimer()
        {
            var w = Start();
            var cell = EmptyCells().First();
            // A SpawnSupplyData entry on the singleton's buffer asks for a crate holding a level-1
            // worker in the chosen cell. The next frame places it.
            w.entityManager.GetBuffer<SpawnSupplyData>(w.singletonEntity).Add(new SpawnSupplyData
            {
                contentEntityType = EntityType.Worker, contentEntityLevel = 1, isPlaceInSpecifiedCell = true, row = cell.row, col = cell.col
            });
            Frames(1);
            Entity crate = Cell(cell.row, cell.col).entity;
            Assert.Equal(SupplyData.State.Born, Get<SupplyData>(crate).state);
            // A crate is Born first and only turns Idle after its born time; only an idle crate
            // opens on a click.
            FramesUntil(() => Get<SupplyData>(crate).state == SupplyData.State.Idle, "crate idle after its born time");

            Click(crate);
            Frames(1);
            Assert.Equal(SupplyData.State.Opening, Get<SupplyData>(crate).state);
            float open = Get<SupplyData>(crate).openDuration;
            // Halfway through its open time the crate still exists. After the other half it is
            // gone, and its worker stands in the cell.
            Frames((int)(open / StandIn.Settings.FrameStep / 2));
            Assert.True(w.entityManager.Exists(crate));

            Seconds(open / 2);
            Assert.False(w.entityManager.Exists(crate));
            Assert.Equal(EntityType.Worker, Get<EntityTypeData>(Cell(cell.row, cell.col).entity).entityType);
        }

        [Fact]
        public void AutoBuildingPaysEachRoundAndManualWaitsToBeCollected()
        {
            var w = Start();
            Entity building = All<BaseFieldData>().Single();
            var b = Get<BuildingData>(building);
            b.produceState = BuildingData.ProduceState.Manual;
            b.rewardState = BuildingData.RewardState.NoReward;
            Set(building, b);
            Set(building, new TimerData { enabled = true, duration = 1 });
            Frames(1);
            // The duration is read back after a frame, so the timing below uses the duration the
            // building actually runs on.
            float duration = Get<TimerData>(building).duration;
            var gold = Gold;

            // In manual mode, two and a half rounds leave one reward waiting and pay no gold.
            Seconds(2.5f * duration);
            Assert.Equal(BuildingData.RewardState.WaitForGet, Get<BuildingData>(building).rewardState);
            Assert.Equal(gold, Gold);

            // BuildingUiDisplayer.GetGoldManual: collect.
            b = Get<BuildingData>(building);
            b.rewardState = BuildingData.RewardState.Get;
            Set(building, b);
            Frames(1);
            // Collecting pays one goldCount, not one per round that ended.
            Assert.Equal(gold + b.goldCount, Gold);

            // PanelCardUpgrade.AutoBtClick: to auto.
            b = Get<BuildingData>(building);
            b.produceState = BuildingData.ProduceState.Auto;
            Set(building, b);
            Set(building, new TimerData { enabled = true, duration = duration });
            gold = Gold;
            Seconds(2.5f * duration);
            // In auto mode the same 2.5 rounds pay the two whole rounds: gold plus 2 × goldCount.
            Assert.Equal(gold + b.goldCount * 2, Gold);
        }

        [Fact]
        public void BuyingBuildingLevelsSpendsGold()
        {
            var w = Start();
            Entity building = All<BaseFieldData>().Single();
            int level = Get<LevelData>(building).level;
            var oldGoldCount = Get<BuildingData>(building).goldCount;
            var cfg = w.cfgData.GetBuildingCfgData(EntityType.BaseField, Get<BuildingData>(building).id);
            // A level's price is upgradeCostBase × upgradeCoefficient^level, with the power
            // computed in float by Mathf.Pow.
            BigNumber price = cfg.upgradeCostBase * (BigNumber)Mathf.Pow(cfg.upgradeCoefficient, level);

            void TryUpgrade(BigNumber gold)
            {
                SetGold(gold);
                Set(building, new TimerData { enabled = true, duration = Get<TimerData>(building).duration });
                var b = Get<BuildingData>(building);
                b.manualUpgradeBuildingState = BuildingData.ManualUpgradeBuildingState.TryUpgrade;
                Set(building, b);
                Frames(1);
            }

            // 99% of the price buys nothing and takes no gold; one more frame returns the request
            // to Idle.
            TryUpgrade(price * 0.99);
            Assert.Equal(level, Get<LevelData>(building).level);
            Assert.Equal(price * 0.99, Gold);
            Frames(1);
            Assert.Equal(BuildingData.ManualUpgradeBuildingState.Idle, Get<BuildingData>(building).manualUpgradeBuildingState);

            TryUpgrade(price);
            Assert.Equal(level + 1, Get<LevelData>(building).level);
            Assert.Equal((BigNumber)0, Gold);
            Assert.True(Get<BuildingData>(building).goldCount > oldGoldCount);

            // The next two levels' prices and half the third's buy two levels for the sum of their prices.
            BigNumber Price(int l) => cfg.upgradeCostBase * (BigNumber)Mathf.Pow(cfg.upgradeCoefficient, l);
            // One request buys as many levels as the gold covers. For example, with base 10,
            // coefficient 2 and starting level 1: 40 + 80 + 80 buys levels 3 and 4 and leaves 80,
            // half of the 160 the next level costs.
            TryUpgrade(Price(level + 1) + Price(level + 2) + Price(level + 3) * 0.5);
            Assert.Equal(level + 3, Get<LevelData>(building).level);
            // The values are compared as doubles to six places because the float powers round.
            Assert.Equal((Price(level + 3) * 0.5).ToDouble(), Gold.ToDouble(), 6);
        }

        [Fact]
        public void OpenedMineWellSpawnsItsMineField()
        {
            var w = Start();
            Entity well = All<MineWellsData>().First();
            var pos = Get<CellPosData>(well);
            DigOut(well);
            Assert.Equal(MineWellsData.State.ReadyToOpen, Get<MineWellsData>(well).state);
            Assert.Equal(well, Cell(pos.row, pos.col).entity);

            Click(well);
            Frames(1);
            Entity field = Cell(pos.row, pos.col).entity;
            Assert.Equal(EntityType.MineField, Get<EntityTypeData>(field).entityType);
            // The field takes the well's mineWellsId as its building id, keeps the well's
            // footprint and starts at level 1.
            Assert.Equal(Get<MineWellsData>(well).mineWellsId, Get<BuildingData>(field).id);
            Assert.Equal((pos.width, pos.height), (Get<CellPosData>(field).width, Get<CellPosData>(field).height));
            Assert.Equal(1, Get<LevelData>(field).level);
        }

        [Fact]
        public void AfkResumeAfterALongOfflineSpanOffersTheCappedRewardAndPaysAllRounds()
        {
            var w = Start();
            Entity building = All<BaseFieldData>().Single();
            var b = Get<BuildingData>(building);
            b.produceState = BuildingData.ProduceState.Auto;
            Set(building, b);
            Frames(1);
            // Gold per second of auto production is one round's goldCount over the timer's
            // duration.
            BigNumber speed = b.goldCount / (BigNumber)Get<TimerData>(building).duration;

            // Away longer than the reward counts.
            long awayS = w.cfgData.constCfgData.afkRewardEffectiveTimeS + 600;
            // The timestamps are written while the engine is paused, so on resume the world reads
            // an absence of awayS seconds.
            StandIn.Engine.Pause(true);
            var storage = w.world.GetExistingSystem<PersistentStorageSystem>();
            long away = w.world.GetExistingSystem<TimestampSystem>().GetTimestampS() - awayS;
            storage.SetString("AFK_REWARD_TIMESTAMP", away.ToString());
            storage.SetString("AFK_SKIP_TIME_TIMESTAMP", away.ToString());
            StandIn.Engine.Pause(false);

            var afk = w.GetSingleton<AFKData>();
            Assert.Equal(AFKData.RewardState.WaitForGet, afk.rewardState);
            Assert.Equal(w.cfgData.constCfgData.afkRewardEffectiveTimeS, afk.duration);
            // The offered duration is capped at afkRewardEffectiveTimeS, and the gold is speed ×
            // afkRewardGoldFactor × that capped span.
            Assert.Equal(speed * w.cfgData.constCfgData.afkRewardGoldFactor * afk.duration, afk.rewardGoldCount);
            // The building worked on all the time away: its rounds are paid in the next frame.
            var gold = Gold;
            Frames(1);
            // The rounds are paid for the whole absence, not the capped span: with a 5 s round and
            // 3,600 s away, at least 720 rounds of goldCount.
            Assert.True(Gold - gold >= b.goldCount * (long)(awayS / Get<TimerData>(building).duration));
        }
    }
}
