using System.IO;
using System.Linq;
using Fenleno.Data;
using Newtonsoft.Json.Linq;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Entities;
using UnityEngine;
using Xunit;
using static Torrevan.Tests.GameBoot;

namespace Torrevan.Tests
{
    /// <summary>
    /// Cards, the AFK reward, the guides and the save, played through the panels, the world's buttons and the
    /// touch screen of the running game.
    /// </summary>
    public class ProgressTests
    {
        // ---- Cards ----

        // The cards button lists the cards in their groups; a card's upgrade spends its cards and tech points,
        // raises its level and the gold of its building; a second upgrade short of cards only shows the tip.
        [Fact]
        public void CardsPanelGroupsCardsAndUpgradeRaisesTheCardAndItsBuildingGold()
        {
            var w = Start();
            Give("2,1,3,0,1"); // three Base Camp cards (the base field's building card), level 1
            SetTech(100);
            var baseField = All<BaseFieldData>()[0];
            var goldAtLevel1 = Get<BuildingData>(baseField).goldCount;

            Tap(Object.FindObjectOfType<GSGame>().content.transform.Find("CardsButton"));
            var cards = UIMgr.Instance.GetPopPanel<PanelCards>();
            Assert.Equal(new[] { 1, 6, 1 }, new[] { cards.foundParent.childCount, cards.notFoundParent.childCount, cards.lockedParent.childCount });
            Assert.Equal("1/8", cards.foundNumText.text);
            var card = cards.foundParent.GetChild(0).GetComponent<ItemCard>();
            Assert.Equal("LV 1", card.levelText.text);
            Assert.Equal("3/2", card.progressNumText.text);

            Press(card.cardBtClick); // the cards lie on each other (no layout in the views), so the card's own button
            var upgrade = UIMgr.Instance.GetPopPanel<PanelCardUpgrade>();
            Assert.Equal(w.cfgData.GetItemString(w.cfgData.GetCardCfgData(1, 0).NameKey), upgrade.cardNameText.text);
            Tap(upgrade.upgradeBt.transform);
            Assert.True(upgrade.upgradeSuccess.activeSelf);
            Assert.Equal("LV 2", upgrade.levelText.text);
            Assert.Equal((BigNumber)90, w.GetSingleton<BagData>().techPoint);
            Assert.Equal(1, (int)CardInBag(1, 0).count.ToDouble());
            Assert.Equal(goldAtLevel1 * w.cfgData.GetCardBuildingBuffCfgData(0, 2), Get<BuildingData>(baseField).goldCount);

            Tap(upgrade.upgradeSuccess.transform);
            Assert.False(upgrade.upgradeSuccess.activeSelf);
            Tap(upgrade.upgradeBt.transform); // 1 card, level 2 needs 4
            Assert.Equal(w.cfgData.GetTip(TipType.UpgradeCardNotEnoughCards), UIMgr.Instance.GetPopPanel<PanelTip>().tipStr.text);
            Assert.Equal(2, CardInBag(1, 0).level);
            Assert.Equal((BigNumber)90, w.GetSingleton<BagData>().techPoint);
        }

        // A discount card short of tech points shows the tech tip; its buff divides the crate price by the
        // level's rate, and the upgraded level's rate replaces the old one.
        [Fact]
        public void WorkerDiscountCardDividesTheCratePriceByItsLevelsRate()
        {
            var w = Start();
            Give("2,5,2,1,1"); // two Cheap Hire cards (worker discount, rarity 1), level 1
            var rates = w.cfgData.GetBuffCfgData(0);
            var (paid1, price1) = CratePricePaid(w);
            Assert.Equal(rates.GetParamBigNumberValue(1).ToDouble(), (price1 / paid1).ToDouble(), 6);

            OpenCardUpgrade(5, 1);
            var upgrade = UIMgr.Instance.GetPopPanel<PanelCardUpgrade>();
            Tap(upgrade.upgradeBt.transform); // 0 tech points, 20 needed
            Assert.Equal(w.cfgData.GetTip(TipType.UpgradeCardNotEnoughTechPoints), UIMgr.Instance.GetPopPanel<PanelTip>().tipStr.text);
            Assert.Equal(1, CardInBag(5, 1).level);

            SetTech(20);
            Tap(upgrade.upgradeBt.transform);
            Assert.Equal(2, CardInBag(5, 1).level);
            Tap(upgrade.upgradeSuccess.transform);
            Tap(upgrade.transform.Find("CloseButton"));
            Tap(UIMgr.Instance.GetPopPanel<PanelCards>().transform.Find("CloseButton"));
            var (paid2, price2) = CratePricePaid(w);
            Assert.Equal(rates.GetParamBigNumberValue(2).ToDouble(), (price2 / paid2).ToDouble(), 6);
        }

        // With both short, the tech points are named (they are checked first).
        [Fact]
        public void CardUpgradeShortOfCardsAndTechNamesTheTech()
        {
            var w = Start();
            Give("2,3,1,0,1"); // one Gold Rush card; level 1 needs 2 and 10 tech
            OpenCardUpgrade(3, 0);
            Tap(UIMgr.Instance.GetPopPanel<PanelCardUpgrade>().upgradeBt.transform);
            Assert.Equal(w.cfgData.GetTip(TipType.UpgradeCardNotEnoughTechPoints), UIMgr.Instance.GetPopPanel<PanelTip>().tipStr.text);
            Assert.Equal(1, CardInBag(3, 0).level);
        }

        // An opened mine well's field produces by hand; its auto icon opens the card's panel: without the card it
        // shows the level needed and no Auto button; with the card at the field's auto level, Auto turns the field
        // to auto production.
        [Fact]
        public void MineFieldAutoIconAndAutoButtonTurnTheFieldToAuto()
        {
            var w = Start();
            var well = All<MineWellsData>().First(e => Get<MineWellsData>(e).mineWellsId == 0);
            var wellData = Get<MineWellsData>(well);
            wellData.state = MineWellsData.State.ReadyToOpen; // as the workers leave it when its health is gone
            Set(well, wellData);
            Frames(2);
            Tap(well);
            FramesUntil(() => All<MineFieldData>().Length == 1 && Get<BuildingData>(All<MineFieldData>()[0]).produceState == BuildingData.ProduceState.Manual, "a manual mine field");
            var field = All<MineFieldData>()[0];

            var ui = ((Torrevan.Display.MineFieldDisplayer)w.entityController.GetDisplayer(field)).buildingUiDisplayer;
            TapWorld(ui.autoIcon.transform.position);
            var upgrade = UIMgr.Instance.GetPopPanel<PanelCardUpgrade>();
            Assert.False(upgrade.autoBt.activeSelf);
            Assert.True(upgrade.notFoundTipText.activeSelf);
            Assert.Equal(string.Format(w.cfgData.GetTip(TipType.LevelText), 1), upgrade.manualText.text);
            Tap(upgrade.transform.Find("CloseButton"));
            Frames(30);

            Give("2,2,1,0,1"); // Mine Field A's card, level 1 = the well's auto level in Stage_0_0
            TapWorld(ui.autoIcon.transform.position);
            Assert.Same(upgrade, UIMgr.Instance.GetPopPanel<PanelCardUpgrade>());
            Assert.True(upgrade.autoBt.activeSelf);
            Assert.False(upgrade.upgradeBt.activeSelf);
            Tap(upgrade.autoBt.transform);
            Assert.Equal(BuildingData.ProduceState.Auto, Get<BuildingData>(field).produceState);
            Frames(30);
            Assert.False(UIMgr.Instance.HasPopPanel<PanelCardUpgrade>());
        }

        // Gold Rush upgraded with its last two cards keeps its level's mine-gold buff after a restart (owned at
        // level 2 with no cards), and when a chest brings more of its cards (at level 1).
        [Fact]
        public void AnUpgradedBuffCardKeepsItsLevelsBuffAfterARestartAndAChest()
        {
            var data = Directory.CreateTempSubdirectory("torrevan-save-").FullName;
            var w = Start(data);
            Give("2,3,2,0,1"); // two Gold Rush cards; level 1 needs 2 and 10 tech
            SetTech(10);
            OpenCardUpgrade(3, 0);
            Tap(UIMgr.Instance.GetPopPanel<PanelCardUpgrade>().upgradeBt.transform);
            var level2 = w.cfgData.GetBuffCfgData(1).GetParamBigNumberValue(2).ToDouble();
            Assert.Equal(level2, MineGoldBuff());

            QuitAndMoveClock(data, 60);
            w = Start(data);
            FramesUntil(() => w.GetSingleton<StageData>().IsInteractive && UIMgr.Instance.HasPopPanel<PanelAFKReward>(), "the stage and the AFK reward panel");
            Assert.Equal((2, 0), (CardInBag(3, 0).level, (int)CardInBag(3, 0).count.ToDouble()));
            Assert.Equal(level2, MineGoldBuff());

            Tap(UIMgr.Instance.GetPopPanel<PanelAFKReward>().getButtonText.transform.parent);
            OpenChest(1); // the small chest: two Mine Field A and two Gold Rush cards
            Assert.Equal(2, (int)CardInBag(3, 0).count.ToDouble());
            Assert.Equal(level2, MineGoldBuff());
        }

        // A chest kind opened again, its model loaded by then, names each card it shows, the ones new to the
        // panel too.
        [Fact]
        public void AChestOpenedAgainNamesItsNewCards()
        {
            var w = Start();
            var seen = new System.Collections.Generic.HashSet<int>();
            for (int i = 0; i < 20 && seen.Count < 5; i++)
            {
                var panel = OpenChest(2); // the middle chest: two of the three common cards and one of the two rare ones
                foreach (var card in panel.panelShowBagItems.singleGoodsParent.GetComponentsInChildren<ItemCard>(true))
                {
                    Assert.Equal(w.cfgData.GetItemString(w.cfgData.GetCardCfgData(card.bagItemData.id, card.bagItemData.rarity).NameKey), card.nameText.text);
                    seen.Add(card.bagItemData.id);
                }
                FramesUntil(() =>
                {
                    if (panel.panelShowBagItems.nextStepBtn.activeInHierarchy) Tap(panel.panelShowBagItems.nextStepBtn.transform);
                    return !UIMgr.Instance.HasPopPanel<PanelOpenChest>();
                }, "the chest panel closed");
            }
            Assert.Equal(5, seen.Count);
        }

        // A random chest hands out its card total over its kinds, each a positive count: the big chest over three
        // kinds of common cards, the middle chest with no elite cards but two kinds of them.
        [Fact]
        public void ARandomChestHandsOutItsCardTotal()
        {
            var w = Start();
            var middle = w.cfgData.GetChestCfgData(2);
            middle.floorCardRarity1 = 0;
            middle.cardKindRarity1 = 2;
            foreach (var id in new[] { 3, 2 })
            {
                var panel = OpenChest(id);
                var cards = w.entityManager.GetBuffer<BagItemData>(w.singletonEntity).Where(i => i.itemType == ItemType.Card).ToArray();
                Assert.DoesNotContain(cards, c => c.count.ToDouble() <= 0);
                Assert.Equal(w.cfgData.GetChestCfgData(id).randomCardTotalCount, cards.Sum(c => (int)c.count.ToDouble()));
                FramesUntil(() =>
                {
                    if (panel.panelShowBagItems.nextStepBtn.activeInHierarchy) Tap(panel.panelShowBagItems.nextStepBtn.transform);
                    return !UIMgr.Instance.HasPopPanel<PanelOpenChest>();
                }, "the chest panel closed");
            }
        }

        static double MineGoldBuff() => Game.entityManager.GetBuffer<BuffEffectData>(Game.singletonEntity)[(int)BuffType.MineGold].value.ToDouble();

        /// <summary>A chest of the table's id on an empty cell, tapped: its panel, once open.</summary>
        static PanelOpenChest OpenChest(int id)
        {
            var cell = EmptyCells().First(c => c.row >= 4);
            Game.entityManager.GetBuffer<SpawnRewardData>(Game.singletonEntity).Add(new SpawnRewardData
                { row = cell.row, col = cell.col, itemType = ItemType.Chest, rewardId = Game.cfgData.GetChestCfgData(id).rewardId, itemId = id });
            Frames(2);
            Tap(Cell(cell.row, cell.col).entity);
            FramesUntil(() => UIMgr.Instance.HasPopPanel<PanelOpenChest>(), "the chest panel");
            return UIMgr.Instance.GetPopPanel<PanelOpenChest>();
        }

        // ---- AFK ----

        // Quit, an hour passes, start again: the reward panel offers the hour's reward; a tap beside its
        // buttons leaves it open and unpaid, the normal button pays it, its coins starting at the button. Again: the double
        // button pays it times the ad factor. Away less than the threshold: nothing is offered.
        [Fact]
        public void AnHourAwayOffersTheAfkRewardPaidNormalOrDouble()
        {
            var data = Directory.CreateTempSubdirectory("torrevan-afk-").FullName;
            Start(data);
            foreach (var factor in new[] { 1f, Game.cfgData.constCfgData.afkRewardGoldAdvertiseFactor })
            {
                QuitAndMoveClock(data, 3600);
                var w = Start(data);
                FramesUntil(() => UIMgr.Instance.HasPopPanel<PanelAFKReward>(), "the AFK reward panel");
                var panel = UIMgr.Instance.GetPopPanel<PanelAFKReward>();
                var afk = w.GetSingleton<AFKData>();
                Assert.InRange(afk.duration, 3600, 3610);
                Assert.Equal(afk.rewardGoldCount.ToString(), panel.rewardContentText.text);
                Assert.Equal(string.Format(w.cfgData.GetTip(TipType.AfkDuration), UITool.GetLeftTimeString(afk.duration, true, false)), panel.afkDurationText.text);

                var gold = w.GetSingleton<BagData>().gold;
                StandIn.Touchscreen.Tap(new Vector2(100, 100)); // beside the buttons: only a reward closes it
                Frames(5);
                Assert.Equal(AFKData.RewardState.WaitForGet, w.GetSingleton<AFKData>().rewardState);
                var text = (factor == 1 ? panel.getButtonText : panel.getDoubleButtonText).transform;
                var at = text.position - GoldAnim.Instance.transform.position;
                Tap(text.parent);
                Assert.Equal(AFKData.RewardState.NoReward, w.GetSingleton<AFKData>().rewardState);
                Assert.Contains(GoldAnim.Instance.GetComponentsInChildren<GoldAnimItem>(), c => Vector3.Distance(c.transform.localPosition, at) < 1);
                Assert.True(w.GetSingleton<BagData>().gold >= gold + afk.rewardGoldCount * factor);
                Assert.True(w.GetSingleton<BagData>().gold < gold + afk.rewardGoldCount * factor + 10);
            }
            QuitAndMoveClock(data, Game.cfgData.constCfgData.afkRewardThresholdSeconds / 2);
            Assert.Equal(AFKData.RewardState.NoReward, Start(data).GetSingleton<AFKData>().rewardState);
        }

        // Quit again before claiming: the next offer still counts from the first pause, not the last one.
        [Fact]
        public void AnUnclaimedAfkRewardCountsFromTheFirstPause()
        {
            var data = Directory.CreateTempSubdirectory("torrevan-afk-").FullName;
            Start(data);
            QuitAndMoveClock(data, 1800);
            Start(data);
            FramesUntil(() => UIMgr.Instance.HasPopPanel<PanelAFKReward>(), "the AFK reward panel");
            QuitAndMoveClock(data, 1800);
            var w = Start(data);
            FramesUntil(() => UIMgr.Instance.HasPopPanel<PanelAFKReward>(), "the AFK reward panel again");
            Assert.InRange(w.GetSingleton<AFKData>().duration, 3600, 3620);
        }

        // Away too briefly for a reward, an hour's play, away half an hour: the reward counts the half hour. Played
        // past the window's end, the reward still waiting, away ten minutes: the reward keeps its duration, the
        // base field's timers make up the ten minutes only, the skip timer does not run back.
        [Fact]
        public void EachTimeAwayCountsOnceAndPlayNotAtAll()
        {
            var w = Start();
            Entity baseField = All<BaseFieldData>().Single();
            float SpawnTimer() => w.entityManager.GetBuffer<MultiTimerData>(baseField)[0].elapsed; // made up even when stopped

            Away(30);
            Assert.Equal(AFKData.RewardState.NoReward, w.GetSingleton<AFKData>().rewardState);
            MoveClock(3600);
            Away(1800);
            var afk = w.GetSingleton<AFKData>();
            Assert.Equal(AFKData.RewardState.WaitForGet, afk.rewardState);
            Assert.InRange(afk.duration, 1800, 1801);

            MoveClock(w.cfgData.constCfgData.afkRewardEffectiveTimeS);
            float elapsed = SpawnTimer(), skipped = w.skipSimTimer.elapsed;
            Away(600);
            Assert.Equal((afk.duration, afk.rewardGoldCount), (w.GetSingleton<AFKData>().duration, w.GetSingleton<AFKData>().rewardGoldCount));
            Assert.InRange(SpawnTimer() - elapsed, 599, 602);
            Assert.True(w.skipSimTimer.elapsed >= skipped);
        }

        // ---- Guides ----

        // A bought worker crate gets the supply guide; opening it finishes that guide and points at the worker; a drop
        // on a cell far from the mines leaves that guide open, a drop beside a mine finishes it; a second worker
        // of the same level opens the merge guide, which the merge finishes.
        [Fact]
        public void SupplyMiningAndMergeGuidesOpenAndFinish()
        {
            var w = Start();
            BuyCrates(2);
            FramesUntil(() => State(GuideType.OpenSupplyGuide) == SpawnGuideData.State.Opened && UIMgr.Instance.HasPopPanel<PanelGuide>(), "the supply guide");
            var crates = All<SupplyData>();
            Tap(crates[0]);
            FramesUntil(() => State(GuideType.MiningGuide) == SpawnGuideData.State.Opened, "the mining guide");
            Assert.Equal(SpawnGuideData.State.Triggered, State(GuideType.OpenSupplyGuide));
            Frames(10);
            var guide = UIMgr.Instance.GetPopPanel<PanelGuide>();
            Assert.Equal(w.cfgData.GetTip(TipType.MiningGuideText), guide.guideText.text);

            var worker = All<WorkerData>().Single();
            var far = EmptyCells().First(c => !NextToMine(c));
            Drag(worker, ScreenPoint(far.row, far.col), 0);
            Frames(10);
            Assert.Equal(SpawnGuideData.State.Opened, State(GuideType.MiningGuide));
            var near = EmptyCells().First(NextToMine);
            Drag(worker, ScreenPoint(near.row, near.col), 0);
            FramesUntil(() => State(GuideType.MiningGuide) == SpawnGuideData.State.Triggered, "the mining guide finished");

            Tap(crates[1]);
            FramesUntil(() => State(GuideType.WorkerSynthesisGuide) == SpawnGuideData.State.Opened, "the merge guide");
            Frames(10);
            Assert.Equal(w.cfgData.GetTip(TipType.WorkerSynthesisGuideText), UIMgr.Instance.GetPopPanel<PanelGuide>().guideText.text);
            var second = All<WorkerData>().Single(e => e != worker);
            Drag(second, ScreenPoint(worker), 0);
            FramesUntil(() => State(GuideType.WorkerSynthesisGuide) == SpawnGuideData.State.Triggered && !UIMgr.Instance.HasPopPanel<PanelGuide>(), "the merge guide finished");
            FramesUntil(() => All<WorkerData>().Length == 1, "the merge");
            Assert.Equal(2, Get<LevelData>(All<WorkerData>()[0]).level);
        }

        // ---- Save and load ----

        // Quit and start again, twice: the stage, the gold, the workers, the buildings' levels, the reward on the
        // ground and the finished guides come back as they were, though the stage file is read frames after the save.
        [Fact]
        public void QuitAndStartAgainKeepsStageGoldWorkersBuildingsAndGuides()
        {
            var data = Directory.CreateTempSubdirectory("torrevan-save-").FullName;
            var w = Start(data);
            ToSecondStage(w);
            SetGold(BigNumber.Parse("1e6"));
            BuyCrates(3);
            FramesUntil(() => All<SupplyData>().Count(e => Get<SupplyData>(e).state == SupplyData.State.Idle) == 3, "three crates");
            foreach (var crate in All<SupplyData>())
                Tap(crate);
            FramesUntil(() => All<WorkerData>().Length == 3, "three workers");
            var baseField = All<BaseFieldData>()[0];
            TapWorld(((Torrevan.Display.BaseFieldDisplayer)w.entityController.GetDisplayer(baseField)).buildingUiDisplayer.levelUpBt.transform.position);
            Assert.True(Get<LevelData>(baseField).level > 1);
            Frames(30);
            var cell = EmptyCells().First(); // a reward on the ground, as a mined-out mine leaves it
            w.entityManager.GetBuffer<SpawnRewardData>(w.singletonEntity).Add(new SpawnRewardData { row = cell.row, col = cell.col, itemType = ItemType.Currency, itemId = 0, count = 7 });
            Frames(2);
            string before = Snapshot(w);

            for (int i = 0; i < 2; i++)
            {
                StandIn.Engine.Quit();
                Game.Destroy();
                w = Start(data, stageCfgFrames: 5);
                FramesUntil(() => All<WorkerData>().Length == 3, "the saved workers");
                Assert.Equal(before, Snapshot(w));
            }
        }

        // The save read a second time into the same world: the check points load again, none twice.
        [Fact]
        public void TheSaveReadAgainLoadsItsCheckPointsAgain()
        {
            var w = Start();
            var storage = w.world.GetExistingSystem<PersistentStorageSystem>();
            storage.SavePlayerData();
            storage.Init();
            storage.Init();
            Assert.Equal(All<CheckPointData>().Length, w.playerData.storageCheckPointDatas.Count);
        }

        // Only finished guides are saved: after a restart the finished supply guide stays finished, the mining
        // guide that was still open opens again for the saved worker.
        [Fact]
        public void AnUnfinishedGuideOpensAgainAfterARestart()
        {
            var data = Directory.CreateTempSubdirectory("torrevan-save-").FullName;
            var w = Start(data);
            BuyCrates(1);
            FramesUntil(() => State(GuideType.OpenSupplyGuide) == SpawnGuideData.State.Opened, "the supply guide");
            Tap(All<SupplyData>()[0]);
            FramesUntil(() => State(GuideType.MiningGuide) == SpawnGuideData.State.Opened, "the mining guide");

            StandIn.Engine.Quit();
            Game.Destroy();
            Start(data);
            FramesUntil(() => State(GuideType.MiningGuide) == SpawnGuideData.State.Opened && UIMgr.Instance.HasPopPanel<PanelGuide>(), "the mining guide again");
            Assert.Equal(SpawnGuideData.State.Triggered, State(GuideType.OpenSupplyGuide));
            Assert.Equal(Game.cfgData.GetTip(TipType.MiningGuideText), UIMgr.Instance.GetPopPanel<PanelGuide>().guideText.text);
        }

        static string Snapshot(TorrevanWorld w)
        {
            var stage = w.GetSingleton<StageData>();
            string Entities<T>(System.Func<Entity, string> what) => string.Join(" ", All<T>().Select(e => (string)Get<CellPosData>(e) + ":" + what(e)).OrderBy(s => s));
            return $"stage {stage.id} gold {w.GetSingleton<BagData>().gold.ToDouble():R}\n" +
                   $"workers {Entities<WorkerData>(e => Get<LevelData>(e).level.ToString())}\n" +
                   $"buildings {Entities<BuildingData>(e => Get<LevelData>(e).level + "/" + Get<BuildingData>(e).produceState)}\n" +
                   $"rewards {Entities<RewardData>(e => Get<RewardData>(e).itemType + "/" + Get<RewardData>(e).count)}\n" +
                   $"guides {string.Join(" ", System.Enum.GetValues<GuideType>().Where(g => State(g) == SpawnGuideData.State.Triggered))}";
        }

        // ---- helpers ----

        static void Give(string card)
        {
            Game.GetSingleton<BagData>().AddBagItemData(Game.entityManager, (BagItemData)card);
            Frames(2);
        }

        static void SetTech(BigNumber tech)
        {
            var bag = Game.GetSingleton<BagData>();
            bag.techPoint = tech;
            Game.SetSingleton(bag);
        }

        static BagItemData CardInBag(int id, int rarity) =>
            Game.GetSingleton<BagData>().GetBagItemData(Game.entityManager, ItemType.Card, id, rarity);

        /// <summary>The cards panel, then the card's own button.</summary>
        static void OpenCardUpgrade(int id, int rarity)
        {
            Tap(Object.FindObjectOfType<GSGame>().content.transform.Find("CardsButton"));
            var cards = UIMgr.Instance.GetPopPanel<PanelCards>();
            var card = cards.itemCardList[cards.itemCardList.FindIndex(c => c.bagItemData.id == id && c.bagItemData.rarity == rarity)];
            Press(card.cardBtClick);
        }

        /// <summary>Buys a worker crate with the buy button: (gold paid, the crate's table price).</summary>
        static (BigNumber, BigNumber) CratePricePaid(TorrevanWorld w)
        {
            SetGold(BigNumber.Parse("1e6"));
            int n = w.GetSingletonWithEntityQuery<BaseFieldData>().spawnedWorkerCount + 1;
            BuyCrates(1);
            Assert.Equal(n, w.GetSingletonWithEntityQuery<BaseFieldData>().spawnedWorkerCount);
            return (BigNumber.Parse("1e6") - w.GetSingleton<BagData>().gold, w.cfgData.GetSpawnWorkerCfgData(n).cost);
        }

        /// <summary>To the second stage (no crates yet) through the developer panel's stage switch, opened as the currency bar does.</summary>
        static void ToSecondStage(TorrevanWorld w)
        {
            UIMgr.Instance.AddPanelAsync<PanelCheat>(null);
            Frames(5);
            var cheat = UIMgr.Instance.GetPopPanel<PanelCheat>();
            cheat.stageIdDropdown.value = cheat.stageIdDropdown.options.FindIndex(o => o.text.EndsWith("(ID:1)"));
            Tap(cheat.transform.Find("SwitchStageButton"));
            FramesUntil(() => w.GetSingleton<StageData>().id == 1 && w.GetSingleton<StageData>().IsInteractive, "stage 1");
        }

        /// <summary>Taps the buy-worker button n times.</summary>
        static void BuyCrates(int n)
        {
            for (int i = 0; i < n; i++)
                Tap(Object.FindObjectOfType<GSGame>().content.transform.Find("BuyWorkerButton"));
        }

        static SpawnGuideData.State? State(GuideType type)
        {
            var buffer = Game.entityManager.GetBuffer<SpawnGuideData>(Game.singletonEntity);
            for (int i = 0; i < buffer.Length; i++)
                if (buffer[i].guideType == type) return buffer[i].state;
            return null;
        }

        static bool NextToMine(CellData c) =>
            new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }.Any(d =>
            {
                int row = c.row + d.Item1, col = c.col + d.Item2;
                if (row < 0 || col < 0 || col >= Game.GetGridData().columnCount) return false;
                var n = Cell(row, col);
                return !n.IsEmpty() && Game.entityManager.HasComponent<MineData>(n.entity);
            });

        static void Press(GameObject button)
        {
            button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Frames(5);
        }

        /// <summary>The game paused, the clock moved on the given seconds, the game back.</summary>
        static void Away(long seconds)
        {
            StandIn.Engine.Pause(true);
            MoveClock(seconds);
            StandIn.Engine.Pause(false);
        }

        /// <summary>The clock moved on while the game runs: the saved pause timestamps are that much older.</summary>
        static void MoveClock(long seconds)
        {
            var storage = Game.world.GetExistingSystem<PersistentStorageSystem>();
            foreach (var key in new[] { "AFK_REWARD_TIMESTAMP", "AFK_SKIP_TIME_TIMESTAMP" })
                if (long.TryParse(storage.GetString(key), out long t)) storage.SetString(key, (t - seconds).ToString());
        }

        /// <summary>Quits the game, then moves the saved pause timestamps back as if the clock had moved on.</summary>
        static void QuitAndMoveClock(string data, long seconds)
        {
            StandIn.Engine.Quit();
            Game.Destroy();
            var file = Path.Combine(data, "PlayerPrefs.json");
            var prefs = JObject.Parse(File.ReadAllText(file));
            foreach (var key in new[] { "Main_AFK_REWARD_TIMESTAMP", "Main_AFK_SKIP_TIME_TIMESTAMP" })
                prefs[key] = (long.Parse((string)prefs[key]) - seconds).ToString();
            File.WriteAllText(file, prefs.ToString());
        }
    }
}
