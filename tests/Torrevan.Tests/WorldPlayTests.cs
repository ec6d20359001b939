using System.Linq;
using Fenleno.Data;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.Display;
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Entities;
using UnityEngine;
using Xunit;
using static Torrevan.Tests.GameBoot;

namespace Torrevan.Tests
{
    /// <summary>
    /// The world played as a player does: taps and drags on the touch screen at the screen point of the
    /// entity's displayer (ClickEntitySystem, DragEntitySystem), buttons and panels (first stage, fresh save).
    /// </summary>
    public class WorldPlayTests
    {
        static EntityManager Em => Game.entityManager;
        static StageData Stage => Game.GetSingleton<StageData>();

        static (int row, int col) At(Entity e) => (Get<CellPosData>(e).row, Get<CellPosData>(e).col);
        static string Tip => Object.FindObjectOfType<PanelTip>()?.tipStr.text;
        static void NoTip() => FramesUntil(() => Object.FindObjectOfType<PanelTip>() == null, "the tip gone", 300);
        static string TipOf(TipType type) => Game.cfgData.GetTip(type);

        /// <summary>A worker, mine well, check point or exit worn down to 0 health, as workers leave it.</summary>
        static void MineOut(Entity e)
        {
            var health = Get<HealthData>(e);
            health.currentHealth = 0;
            Set(e, health);
            Frames(2);
        }

        /// <summary>The buy-worker button's screen point (its canvas's UI camera).</summary>
        static Vector2 BuyButtonPoint()
        {
            var buy = Object.FindObjectOfType<GSGame>().transform.Find("Content/BuyWorkerButton");
            Vector3 p = buy.GetComponentInParent<Canvas>().worldCamera.WorldToScreenPoint(buy.position);
            return new Vector2(p.x, p.y);
        }

        /// <summary>Taps through the chest, new-stage and card-unlock panels until done holds.</summary>
        static void PressPanelsUntil(System.Func<bool> done, string what)
        {
            FramesUntil(() =>
            {
                if (done()) return true;
                foreach (var panel in new PanelBase[] { Object.FindObjectOfType<PanelOpenChest>(), Object.FindObjectOfType<PanelNewStage>(), Object.FindObjectOfType<PanelCardUnlock>() })
                {
                    var button = panel && panel.gameObject.activeInHierarchy
                        ? panel.GetComponentsInChildren<UnityEngine.UI.Button>().LastOrDefault(b => b.gameObject.activeInHierarchy && b.interactable) : null;
                    if (button) { Tap(button.transform); return false; }
                }
                return false;
            }, what);
        }

        // ---- jobs ----

        [Fact]
        public void CratesRewardsAndBuildingButtonsAnswerTaps()
        {
            var w = Start();
            var buy = Object.FindObjectOfType<GSGame>().transform.Find("Content/BuyWorkerButton");
            // The button shows the next worker's cost, and the next one's after a purchase.
            var price = buy.GetComponentInChildren<UnityEngine.UI.Text>();
            string Cost() => w.world.GetExistingSystem<BaseFieldManuallySpawnSupplySystem>().GetSpawnWorkerGoldCost(w.GetSingletonWithEntityQuery<BaseFieldData>()).ToString();
            string first = Cost();
            Assert.Equal(first, price.text);
            Tap(buy);
            Assert.NotEqual(first, Cost());
            Assert.Equal(Cost(), price.text);
            Tap(buy);
            FramesUntil(() => All<SupplyData>().Length == 2 && All<SupplyData>().All(c => Get<SupplyData>(c).state == SupplyData.State.Idle), "two idle crates");
            foreach (var crate in All<SupplyData>())
            {
                var (row, col) = At(crate);
                Tap(crate);
                FramesUntil(() => !Em.Exists(crate), "the crate opened");
                Assert.Equal(EntityType.Worker, Get<EntityTypeData>(Cell(row, col).entity).entityType);
            }

            // Ground rewards: gold and tech, each collected once by a tap.
            var cells = EmptyCells().Where(c => c.row >= 4).Take(2).ToArray();
            var buffer = Em.GetBuffer<SpawnRewardData>(w.singletonEntity);
            buffer.Add(new SpawnRewardData { row = cells[0].row, col = cells[0].col, itemType = ItemType.Currency, itemId = 0, count = 7 });
            buffer.Add(new SpawnRewardData { row = cells[1].row, col = cells[1].col, itemType = ItemType.Currency, itemId = 1, count = 3 });
            Frames(2);
            BigNumber gold = Gold, tech = w.GetSingleton<BagData>().techPoint;
            Tap(Cell(cells[0].row, cells[0].col).entity);
            Tap(Cell(cells[1].row, cells[1].col).entity);
            Assert.Equal(gold + 7, Gold);
            Assert.Equal(tech + 3, w.GetSingleton<BagData>().techPoint);
            Assert.True(Cell(cells[0].row, cells[0].col).IsEmpty() && Cell(cells[1].row, cells[1].col).IsEmpty());
            // A mine's gold beside the check point (row 10): the tap is the reward's, not the check point's.
            MineOut(Cell(9, 3).entity);
            Tap(Cell(9, 3).entity);
            Assert.True(Cell(9, 3).IsEmpty());
            // Gold beside the base field, tapped on its side toward the base field: the reward's, not the level-up button's.
            Em.GetBuffer<SpawnRewardData>(w.singletonEntity).Add(new SpawnRewardData { row = 1, col = 1, itemType = ItemType.Currency, itemId = 0, count = 5 });
            Frames(2);
            TapWorld(((Component)w.entityController.GetDisplayer(Cell(1, 1).entity)).transform.position + Vector3.right * 0.3f);
            Assert.True(Cell(1, 1).IsEmpty());

            // The first mine well, worn down, opens into its mine field.
            Entity well = All<MineWellsData>().OrderBy(e => Get<CellPosData>(e).row).First();
            var wellAt = At(well);
            MineOut(well);
            Tap(well);
            Entity field = Cell(wellAt.row, wellAt.col).entity;
            Assert.Equal(EntityType.MineField, Get<EntityTypeData>(field).entityType);
            // A display update during its born clip leaves the clip to end.
            var fieldDisplayer = (MineFieldDisplayer)w.entityController.GetDisplayer(field);
            FramesUntil(() => fieldDisplayer.isPlayingBorn, "the mine field's born clip");
            w.entityController.UpdateDisplayer(field);
            Seconds(1.1f);
            Assert.False(fieldDisplayer.isPlayingBorn);

            // Level up the base field: refused without the gold, bought with it.
            Entity baseField = All<BaseFieldData>().Single();
            var ui = ((BaseFieldDisplayer)w.entityController.GetDisplayer(baseField)).buildingUiDisplayer;
            int level = Get<LevelData>(baseField).level;
            w.world.GetExistingSystem<BuildingManuallyUpgradeSystem>().GetUpgradeGoldCost(0, Get<LevelData>(baseField), Get<EntityTypeData>(baseField), Get<BuildingData>(baseField), out BigNumber cost, out _, out _);
            SetGold(cost * 0.5);
            TapWorld(ui.levelUpBt.transform.position);
            Assert.Equal(level, Get<LevelData>(baseField).level);
            SetGold(cost);
            TapWorld(ui.levelUpBt.transform.position);
            Assert.Equal(level + 1, Get<LevelData>(baseField).level);
            Assert.Equal(level + 1 + "", ui.level.text);

            // The mine field produces by hand: its reward icon collects, its auto icon opens the card panel.
            var fieldUi = ((MineFieldDisplayer)w.entityController.GetDisplayer(field)).buildingUiDisplayer;
            FramesUntil(() => Get<BuildingData>(field).rewardState == BuildingData.RewardState.WaitForGet, "the mine field's gold to collect");
            gold = Gold;
            TapWorld(fieldUi.rewardIcon.transform.position);
            Assert.Equal(gold + Get<BuildingData>(field).goldCount, Gold);
            TapWorld(fieldUi.autoIcon.transform.position);
            FramesUntil(() => Object.FindObjectOfType<PanelCardUpgrade>()?.gameObject.activeInHierarchy == true, "PanelCardUpgrade");
        }

        [Fact]
        public void DraggedWorkersMineCarryGoldMergeAndOpenRewards()
        {
            var w = Start();
            // The base field produces by hand here, so unloading is the only gold and the only coin animation.
            Entity baseField = All<BaseFieldData>().Single();
            var building = Get<BuildingData>(baseField);
            building.produceState = BuildingData.ProduceState.Manual;
            Set(baseField, building);
            Entity a = SpawnWorker(Cell(4, 2), 1), b = SpawnWorker(Cell(4, 5), 2), c = SpawnWorker(Cell(3, 3), 1);

            // Onto a free cell; then onto a rock, which lands it on the free cell nearest the finger.
            Drag(a, ScreenPoint(4, 4));
            Assert.Equal((4, 4), At(a));
            Assert.True(Cell(4, 2).IsEmpty());
            Drag(c, ScreenPoint(Cell(5, 0).entity));
            Assert.Equal(EntityType.Obstacle, Get<EntityTypeData>(Cell(5, 0).entity).entityType);
            Assert.Equal((5, 1), At(c));

            // Onto a mine: it stands on the mine's free neighbour cell and mines it.
            Entity mine = Cell(6, 5).entity;
            Drag(b, ScreenPoint(mine));
            Assert.Equal((5, 5), At(b));
            Assert.Equal(mine, Get<TargetData>(b).mineTarget);
            var label = ((Component)w.entityController.GetDisplayer(mine)).GetComponentInChildren<RemainTimeDisplayer>();
            FramesUntil(() => label.text.text == "5" + w.cfgData.GetTip(TipType.Second), "the mine's time left (5 health, 2 a second: 5 s at least)", 60);
            Assert.True(label.visibleNode.activeSelf);

            // Full, it walks to the unload point and back; unloading pays its level's gold and starts the coin animation.
            FramesUntil(() => !GoldAnim.Instance.goldAnimItems.Any(i => i.state == GoldAnimItem.State.Playing), "no coins flying", 60);
            FramesUntil(() => Get<UnloadData>(b).state == UnloadData.State.MoveToUnloadPoint, "the walk to the unload point");
            var start = Get<UnloadData>(b).curGridPos;
            Frames(5);
            Assert.NotEqual(start, Get<UnloadData>(b).curGridPos);
            var gold = Gold;
            FramesUntil(() => Get<UnloadData>(b).state == UnloadData.State.Unloading, "unloading");
            var speed = w.world.GetExistingSystem<BuildingProduceSystem>().GetAutoGoldSpeed();
            Assert.Equal(gold + 2 * (w.cfgData.constCfgData.workerUnloadGold * speed + w.cfgData.constCfgData.workerUnloadFloorGold), Gold);
            Assert.Equal(Get<UnloadData>(b).targetGridPos, Get<UnloadData>(b).curGridPos);
            FramesUntil(() => GoldAnim.Instance.goldAnimItems.Any(i => i.state == GoldAnimItem.State.Playing), "the coin animation", 300);
            FramesUntil(() => Get<UnloadData>(b).state == UnloadData.State.MoveBack, "the walk back");
            FramesUntil(() => Get<UnloadData>(b).state <= UnloadData.State.Loading, "back at its cell");
            Assert.Equal((5, 5), At(b));

            // The mine dies and drops its reward; a worker dropped on the reward opens it and takes its cell
            // (a worker of its level within a cell of the finger would take the drop as a merge).
            FramesUntil(() => !Em.Exists(mine), "the mine mined out");
            FramesUntil(() => Get<EntityTypeData>(Cell(6, 5).entity).entityType == EntityType.Reward, "the mine's reward");
            Entity reward = Cell(6, 5).entity;
            Drag(a, ScreenPoint(reward));
            Assert.False(Em.Exists(reward));
            Assert.Equal((6, 5), At(a));

            // Onto a worker of its level: they merge into one of the next level.
            Drag(c, ScreenPoint(a));
            FramesUntil(() => !Em.Exists(a) || !Em.Exists(c), "the merge");
            Entity merged = Em.Exists(a) ? a : c;
            Assert.Equal(2, Get<LevelData>(merged).level);
            Assert.Equal(2, All<WorkerData>().Length);
        }

        [Fact]
        public void CheckPointAndExitTapsCarryTheStageOnAndTheLastStageWraps()
        {
            var w = Start();
            Entity checkPoint = All<CheckPointData>().Single();
            Entity well = All<MineWellsData>().OrderBy(e => Get<CellPosData>(e).row).First();
            int checkPointRow = Get<CellPosData>(checkPoint).row;
            var (baseRow, _) = At(All<BaseFieldData>().Single());
            var unloadRows = All<UnloadPointData>().Select(e => At(e).row).OrderBy(r => r).ToArray();
            float cameraZ = Camera.main.transform.position.z;

            // Worn down while the mine well below it is closed: the tap only shows a tip.
            MineOut(checkPoint);
            Assert.Equal(CheckPointData.State.Ready, Get<CheckPointData>(checkPoint).state);
            // Its displayer set up again (as a pooled one is) still shows the open button.
            var checkPointDisplayer = (CheckPointDisplayer)w.entityController.GetDisplayer(checkPoint);
            checkPointDisplayer.InitEntity(checkPoint);
            Frames(1);
            Assert.True(checkPointDisplayer.transform.Find("P_ExitBuildingButton").gameObject.activeSelf);
            Tap(checkPoint);
            Assert.Equal(CheckPointData.State.Ready, Get<CheckPointData>(checkPoint).state);
            Assert.Equal(TipOf(TipType.OpenCheckPointWhileNotAllMineWellsUnlocked), Tip);

            MineOut(well);
            Tap(well);
            Frames(2);
            Tap(checkPoint);
            Assert.Equal(CheckPointData.State.Opening, Get<CheckPointData>(checkPoint).state);
            PressPanelsUntil(() => Get<CheckPointData>(checkPoint).state == CheckPointData.State.Opened
                && Stage.passStageAnimState == StageData.PassStageAnimState.Idle, "the sub-stage");
            int moved = At(All<BaseFieldData>().Single()).row - baseRow;
            Assert.True(moved > checkPointRow - baseRow, $"base field moved {moved} rows past the check point");
            Assert.Equal(unloadRows.Select(r => r + moved), All<UnloadPointData>().Select(e => At(e).row).OrderBy(r => r));
            Assert.Equal(checkPointRow, Stage.currentStageRowBottom);
            Assert.True(Camera.main.transform.position.z > cameraZ);

            PassByTheExit(w, 1);
            Assert.False(Stage.isAllStagePassed);
            Assert.Equal(w.cfgData.GetStageInfoCfgData(w.themeType, 1).workerCountLimit, Stage.maxWorkerSlotCount);
            // Stage 1 is the last: passing it wraps to the first.
            PassByTheExit(w, 0);
            Assert.True(Stage.isAllStagePassed);
        }

        /// <summary>Wears the exit and wells down, taps them open, taps the exit and the pass-stage panels.</summary>
        static void PassByTheExit(TorrevanWorld w, int nextId)
        {
            Entity exit = All<ExitData>().Single();
            MineOut(exit);
            foreach (var well in All<MineWellsData>().Where(e => Get<MineWellsData>(e).state != MineWellsData.State.Open))
            {
                MineOut(well);
                Tap(well);
            }
            Frames(2);
            Entity worker = SpawnWorker(EmptyCells().First(), 1);
            Tap(exit);
            Assert.Equal(ExitData.State.Launching, Get<ExitData>(exit).state);
            Assert.Equal(StageData.StageState.Passing, Stage.State);
            Frames(2);
            Assert.True(((WorkerDisplayer)w.entityController.GetDisplayer(worker)).isPlayingStageClearAnimation, "StageClear takes the workers");

            bool newStageShown = false, cardsShown = false;
            PressPanelsUntil(() =>
            {
                Assert.InRange(Stage.currentStageRowTop, 0, w.GetGridData().rowCount - 1); // all markers passed: the top row
                newStageShown |= Object.FindObjectOfType<PanelNewStage>()?.gameObject.activeInHierarchy == true;
                cardsShown |= Stage.passStageAnimState == StageData.PassStageAnimState.ShowUnlockCards;
                return Stage.id == nextId && Stage.State == StageData.StageState.NotPassed && Stage.passStageAnimState == StageData.PassStageAnimState.Idle;
            }, "stage " + nextId);
            Assert.True(newStageShown && cardsShown);
            Assert.Equal(0, Stage.currentStageRowBottom);
        }

        // ---- what the rules turn down ----

        [Fact]
        public void TapsTheCodeTurnsDownChangeNothing()
        {
            var w = Start();
            // A crate still flying out of the base field does not open.
            Tap(Object.FindObjectOfType<GSGame>().transform.Find("Content/BuyWorkerButton"));
            FramesUntil(() => All<SupplyData>().Length == 1, "a crate");
            Entity crate = All<SupplyData>().Single();
            Frames(3);
            Assert.Equal(SupplyData.State.Born, Get<SupplyData>(crate).state);
            Tap(crate);
            Assert.NotEqual(SupplyData.State.Opening, Get<SupplyData>(crate).state);

            // A closed mine well shows the locked tip.
            Entity well = All<MineWellsData>().First();
            Tap(well);
            Assert.Equal(MineWellsData.State.Idle, Get<MineWellsData>(well).state);
            Assert.Equal(TipOf(TipType.MineWellsLocked), Tip);
            NoTip();

            // A check point or exit still standing ignores taps; a worn-down exit waits for every well.
            Entity checkPoint = All<CheckPointData>().Single(), exit = All<ExitData>().Single();
            Tap(checkPoint);
            Tap(exit);
            Assert.Equal(CheckPointData.State.NotReady, Get<CheckPointData>(checkPoint).state);
            Assert.Equal(ExitData.State.NotReady, Get<ExitData>(exit).state);
            MineOut(exit);
            Tap(exit);
            Assert.Equal(ExitData.State.Ready, Get<ExitData>(exit).state);
            Assert.Equal(TipOf(TipType.OpenExitWhileNotAllMineWellsUnlocked), Tip);

            // A mine field in auto production opens no card panel.
            MineOut(well);
            var at = At(well);
            Tap(well);
            Entity field = Cell(at.row, at.col).entity;
            var b = Get<BuildingData>(field);
            b.produceState = BuildingData.ProduceState.Auto;
            Set(field, b);
            Frames(2);
            TapWorld(((MineFieldDisplayer)w.entityController.GetDisplayer(field)).buildingUiDisplayer.autoIcon.transform.position);
            Frames(10);
            Assert.Null(Object.FindObjectOfType<PanelCardUpgrade>());

            // A touch on the check point lifted over the UI (the buy button): no tap, and no click stays open.
            StandIn.Touchscreen.Touch(TouchPhase.Began, ScreenPoint(checkPoint));
            Frames(1);
            StandIn.Touchscreen.Touch(TouchPhase.Ended, BuyButtonPoint());
            Frames(2);
            Assert.False(Game.GetSingleton<InputStateData>().isClicking);
        }

        [Fact]
        public void DropsTheCodeTurnsDownPlaceTheWorkerOnTheNearestFreeCell()
        {
            var w = Start();
            Entity one = SpawnWorker(Cell(4, 2), 1), two = SpawnWorker(Cell(4, 4), 2), mine = Cell(9, 2).entity;

            // On a worker of another level: no merge.
            Drag(one, ScreenPoint(two));
            Assert.True(Em.Exists(one) && Em.Exists(two));
            Assert.Equal(1, Get<LevelData>(one).level);
            Assert.NotEqual(At(two), At(one));
            Assert.True(Get<CellPosData>(one).row >= 3 && Get<CellPosData>(one).row <= 5 && Get<CellPosData>(one).col >= 3, $"next to the finger: {At(one)}");

            // On a mine walled in by other mines (once one's figure has slid off two's): not its target, a free cell of its own.
            Seconds(1);
            Drag(two, ScreenPoint(mine));
            Assert.NotEqual(mine, Get<TargetData>(two).mineTarget);
            Assert.NotEqual((4, 4), At(two));
            Assert.Equal(two, Cell(At(two).row, At(two).col).entity);

            // Past the stage's top row (beyond the check point): back inside the stage.
            Drag(two, ScreenPoint(15, 3));
            Assert.True(At(two).row <= Stage.currentStageRowTop, $"{At(two)} within rows ..{Stage.currentStageRowTop}");

            // On an empty cell far from a worker of its level that mines (no unload trip yet): no merge.
            Entity miner = SpawnWorker(Cell(5, 5), 3, Cell(6, 5)), three = SpawnWorker(Cell(3, 0), 3);
            Drag(three, ScreenPoint(0, 0));
            Assert.True(Em.Exists(miner) && Em.Exists(three), "no merge");
            Assert.Equal((0, 0), At(three));

            // Lifted over the UI (the buy button): the drag ends all the same, on a free cell.
            Drag(three, BuyButtonPoint());
            Assert.False(Game.GetSingleton<InputStateData>().isDragging);
            Assert.Equal(three, Cell(At(three).row, At(three).col).entity);
        }

        [Fact]
        public void RandomCratesComeOncePerCooldown()
        {
            var w = Start();
            float lower = w.cfgData.constCfgData.randomSupplyTimeLowerLimit;
            int randomCrates = 0;
            var seen = new System.Collections.Generic.HashSet<Entity>();
            // Two lower limits (and a little) of game time hold one cooldown of at most the upper limit, and at most two.
            for (int i = 0; i < (2 * lower + 10) / 5; i++)
            {
                Seconds(5);
                foreach (var crate in All<SupplyData>())
                    if (Get<SupplyData>(crate).contentEntityType == EntityType.Null && seen.Add(crate)) randomCrates++;
            }
            Assert.InRange(randomCrates, 1, 2);
        }
    }
}
