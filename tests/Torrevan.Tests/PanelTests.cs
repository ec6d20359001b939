using System.IO;
using System.Linq;
using Fenleno.Audio;
using Torrevan.Audio;
using Torrevan.Common;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Torrevan.UI;
using UnityEngine;
using Xunit;

namespace Torrevan.Tests
{
    /// <summary>
    /// The cheat panel, the language switch, audio, tips, the load shutter, the panel background and the screen-fit
    /// rim, played in the running game through taps on the touch stand-in.
    /// </summary>
    public class PanelTests
    {
        // PanelCheat opened as PanelCurrency.OnDiamondBtnClick does outside Publish; its buttons tapped on the screen.
        [Fact]
        public void CheatPanelAddsAndRemovesItemsSkipsTimeSpawnsAWorkerAndJumpsToAStage()
        {
            var world = GameBoot.Start();
            var cheat = OpenCheat();

            cheat.itemsInputField.text = "0,2,5;0,1,7";
            Tap(cheat, "AddBagItemsButton");
            var gold = world.GetSingleton<BagData>().gold;
            cheat.itemsInputField.text = "0,2,2;0,0,1";
            Tap(cheat, "RemoveBagItemsButton");
            Assert.Equal("3", world.GetSingleton<BagData>().diamond.ToString());
            Assert.Equal(gold - 1, world.GetSingleton<BagData>().gold);

            cheat.itemTypeDropdown.value = (int)ItemType.Card;
            cheat.itemIdDropdown.value = 1;
            cheat.itemCountInputField.text = "2";
            Tap(cheat, "AddBagItemButton");
            var card = world.cfgData.cardCfgDataList[1];
            Assert.Equal("2", world.GetSingleton<BagData>().GetBagItemData(world.entityManager, ItemType.Card, card.id, card.rarity).count.ToString());

            var time = world.world.Time.ElapsedTime;
            cheat.skipTimeInputField.text = "600";
            Tap(cheat, "SkipTimeButton");
            Assert.True(world.world.Time.ElapsedTime - time >= 600);
            SeeTip("跳过了" + UITool.GetLeftTimeString(600));

            int level4 = WorkersOfLevel(4);
            cheat.spawnWorkerLevelInputField.text = "4";
            Tap(cheat, "SpawnWorkerButton");
            Assert.Equal(level4 + 1, WorkersOfLevel(4));

            Assert.Equal(0, world.GetSingleton<StageData>().id);
            Assert.Equal(0, cheat.stageIdDropdown.value);
            cheat.stageIdDropdown.value = 1;
            Tap(cheat, "SwitchStageButton");
            Assert.True(cheat.isClosed);
            GameBoot.FramesUntil(() => world.GetSingleton<StageData>().id == 1 && StagesReady() == 2, "stage 2");

            cheat = OpenCheat();
            Assert.Equal(1, cheat.stageIdDropdown.value);
            cheat.stageIdDropdown.value = 0;
            Tap(cheat, "SwitchStageButton");
            GameBoot.FramesUntil(() => world.GetSingleton<StageData>().id == 0 && StagesReady() == 3, "stage 1 again");
            lock (GameBoot.Log) Assert.DoesNotContain(GameBoot.Log, l => l.StartsWith("Exception:"));
        }

        // The reset button wipes the save file and PlayerPrefs, and the quit that follows writes nothing back.
        [Fact]
        public void CheatPanelResetsTheSave()
        {
            var world = GameBoot.Start();
            var data = StandIn.Settings.DataPath;
            var cheat = OpenCheat();
            cheat.itemsInputField.text = "0,2,9";
            Tap(cheat, "AddBagItemsButton");
            StandIn.Engine.Quit();
            Assert.Equal("9", GameBoot.Start(data).GetSingleton<BagData>().diamond.ToString());

            Tap(OpenCheat(), "ResetPlayerDataButton");
            SeeTip("数据已重置，重启游戏后生效！");
            Assert.Empty(Directory.GetFiles(data, "*.data"));
            StandIn.Engine.Quit();
            Assert.Empty(Directory.GetFiles(data, "*.data"));
            Assert.Equal("0", GameBoot.Start(data).GetSingleton<BagData>().diamond.ToString());
        }

        // The language switch reloads the language tables, pushes the language to every UI item (the inactive load
        // shutter too), broadcasts LanguageChange and says so in a tip; the cards panel, opened before, speaks it when
        // it opens again.
        [Fact]
        public void CheatPanelSwitchesTheLanguage()
        {
            var world = GameBoot.Start();
            var cardsButton = Object.FindObjectOfType<GSGame>().content.transform.Find("CardsButton");
            GameBoot.Tap(cardsButton);
            GameBoot.Tap(UIMgr.Instance.GetPopPanel<PanelCards>().transform.Find("CloseButton"));
            var other = CommonEnv.Language == Language.English ? Language.Chinese : Language.English;
            var shutter = Object.FindObjectOfType<GSGame>().loadShutter;
            int broadcasts = 0;
            UIMgr.Instance.eventCenter.AddListener(UIEvent.LanguageChange, () => broadcasts++);
            var tip = world.cfgData.GetTip(TipType.FlyToNextPlanet);
            var stageKey = world.cfgData.GetStageInfoCfgData(ThemeType.Main, 0).NameKey;
            var stageName = world.cfgData.GetItemString(stageKey);

            var cheat = OpenCheat();
            cheat.languageDropdown.value = (int)other;
            Tap(cheat, "SwitchLanguageButton");
            SeeTip("切换成功");

            Assert.Equal(other, CommonEnv.Language);
            Assert.NotEqual(tip, world.cfgData.GetTip(TipType.FlyToNextPlanet));
            Assert.Equal(world.cfgData.GetTip(TipType.FlyToNextPlanet), shutter.text.text);
            Assert.NotEqual(stageName, world.cfgData.GetItemString(stageKey));
            Assert.Equal(1, broadcasts);

            Tap(cheat, "Background/CloseButton");
            GameBoot.Tap(cardsButton);
            var card = UIMgr.Instance.GetPopPanel<PanelCards>().notFoundParent.GetChild(0).GetComponent<ItemCard>();
            Assert.Equal(world.cfgData.GetTip(TipType.CardsNotFound), card.notFoundText.text);
        }

        // The main theme plays on AudioMgr's music source; a tapped button's ButtonSound plays the click sound on
        // the sound source.
        [Fact]
        public void MusicAndButtonSoundsPlayThroughAudioMgr()
        {
            GameBoot.Start();
            var sources = AudioMgr.Instance.GetComponents<AudioSource>();
            Assert.True(sources[0].isPlaying);
            Assert.True(sources[0].loop);
            Assert.Equal("Music_01", sources[0].clip.name);

            var cheat = OpenCheat();
            sources[1].StandInOneShots.Clear();
            Tap(cheat, "PrintBagItemButton");
            Tap(cheat, "SkipTimeButton");
            Assert.Equal(new[] { "Sound_01", "Sound_01" }, sources[1].StandInOneShots.Select(c => c.name).Where(n => n == "Sound_01"));
        }

        // The load shutter covers the world with its text until the world's init finishes; a tip shows its text and
        // goes by itself; the background's close button closes its panel, which opens again; on a 3:4 screen the rim
        // panel sizes its left and right bars.
        [Fact]
        public void ShutterTipBackgroundAndRim()
        {
            StandIn.Settings.ScreenWidth = 1440;
            try
            {
                GameBoot.ToLogin().transform.Find("StartButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                PanelLoadShutter shutter = null;
                GameBoot.FramesUntil(() => (shutter = Object.FindObjectOfType<PanelLoadShutter>()) != null && shutter.text.text != "", "the load shutter's text");
                Assert.Equal(1f, shutter.canvasGroup.alpha);
                GameBoot.FramesUntil(() => GameBoot.Logged(GameBoot.InitFinishLog), "the world");
                GameBoot.Frames(2);
                Assert.False(shutter.gameObject.activeSelf);
                Assert.Equal(TorrevanWorld.ActiveWorld.cfgData.GetTip(TipType.FlyToNextPlanet), shutter.text.text);

                UIMgr.Instance.ShowTip("提示一");
                SeeTip("提示一");
                var tip = UIMgr.Instance.popPanelList.OfType<PanelTip>().First(t => t.tipStr.text == "提示一");
                GameBoot.Seconds(3);
                Assert.True(tip.isClosed);
                Assert.DoesNotContain(tip, UIMgr.Instance.popPanelList);

                var cheat = OpenCheat();
                Tap(cheat, "Background/CloseButton");
                Assert.True(cheat.isClosed);
                Assert.Same(cheat, OpenCheat());

                var rim = UIMgr.Instance.switchSceneCanvas.GetComponentInChildren<PanelScreenFitRim>();
                Assert.Equal(new[] { true, true, false, false }, rim.rimNodes.Select(n => n.gameObject.activeSelf));
                Assert.Equal(181f, rim.rimNodes[0].sizeDelta.x);
                Assert.Equal(180f, rim.rimNodes[1].sizeDelta.x, 3);
            }
            finally { StandIn.Settings.ScreenWidth = 1080; }
        }

        // Mistakes the cheat panel checks for: no item text, a time or level that is not a number, the language
        // already in use; and in Publish the diamond opens nothing.
        [Fact]
        public void CheatPanelMistakesChangeNothing()
        {
            var world = GameBoot.Start();
            GameBoot.FramesUntil(() => UIMgr.Instance.HasPopPanel<PanelCurrency>(), "the currency bar");
            GameBoot.Tap(UIMgr.Instance.GetPopPanel<PanelCurrency>().diamondNode.transform);
            GameBoot.Frames(5);
            Assert.False(UIMgr.Instance.HasPopPanel<PanelCheat>());

            var cheat = OpenCheat();
            cheat.itemsInputField.text = "";
            Tap(cheat, "AddBagItemsButton");
            SeeTip("道具字符串格式为：ItemType,ItemID,Count,Rarity");
            Assert.Equal("0", world.GetSingleton<BagData>().diamond.ToString());

            var time = world.world.Time.ElapsedTime;
            cheat.skipTimeInputField.text = "ten";
            Tap(cheat, "SkipTimeButton");
            Assert.True(world.world.Time.ElapsedTime - time < 1);

            int workers = GameBoot.All<WorkerData>().Length;
            cheat.spawnWorkerLevelInputField.text = "x";
            Tap(cheat, "SpawnWorkerButton");
            Assert.Equal(workers, GameBoot.All<WorkerData>().Length);

            var tip = world.cfgData.GetTip(TipType.FlyToNextPlanet);
            Tap(cheat, "SwitchLanguageButton");
            SeeTip("选择的语言与当前语言相同");
            Assert.Equal(tip, world.cfgData.GetTip(TipType.FlyToNextPlanet));
        }

        // AudioMgr's rules: one sound at most once per 0.05 s, an unknown id logs and plays nothing, music that
        // stopped while it should play starts again.
        [Fact]
        public void AudioMgrThrottlesSkipsUnknownSoundsAndKeepsTheMusicGoing()
        {
            GameBoot.Start();
            var sources = AudioMgr.Instance.GetComponents<AudioSource>();
            GameBoot.Frames(2);
            sources[1].StandInOneShots.Clear();
            AudioMgr.Instance.PlaySound(AudioID.OPEN_CHEST);
            AudioMgr.Instance.PlaySound(AudioID.OPEN_CHEST);
            AudioMgr.Instance.PlaySound(99);
            Assert.Single(sources[1].StandInOneShots);
            Assert.True(GameBoot.Logged("Error: GetAudioClip failed with audioID:99"));

            sources[0].Stop();
            GameBoot.Frames(1);
            Assert.True(sources[0].isPlaying);
        }

        // Music switched off, stopped while off, switched on and asked for again is kept going as before.
        [Fact]
        public void MusicStoppedWhileSwitchedOffPlaysAgainWhenAskedFor()
        {
            GameBoot.Start();
            var sources = AudioMgr.Instance.GetComponents<AudioSource>();
            try
            {
                AudioMgr.IsPlayMusic = false;
                AudioMgr.Instance.RefreshMusicAndSoundEnabled();
                AudioMgr.Instance.StopMusic();
                AudioMgr.IsPlayMusic = true;
                AudioMgr.Instance.RefreshMusicAndSoundEnabled();
                AudioMgr.Instance.PlayMusic(1);
                sources[0].Stop();
                GameBoot.Frames(1);
                Assert.True(sources[0].isPlaying);
            }
            finally
            {
                AudioMgr.IsPlayMusic = true;
            }
        }

        // Tip branches: a tip while another is open is a new object, destroyed when it closes; a tip that is not
        // closeable stays, with its shutter, until ClearTip; TipType.Null shows an empty tip without an error.
        [Fact]
        public void TipsStackStayOrClearAsAsked()
        {
            GameBoot.Start();
            UIMgr.Instance.ShowTip("一");
            SeeTip("一");
            UIMgr.Instance.ShowTip("二");
            SeeTip("二");
            var tips = UIMgr.Instance.popPanelList.OfType<PanelTip>().Where(t => t.tipStr.text == "一" || t.tipStr.text == "二").ToArray();
            Assert.Equal(new[] { "一", "二" }, tips.Select(t => t.tipStr.text));
            GameBoot.Seconds(3);
            Assert.True(tips[0]);
            Assert.False(tips[1]);

            UIMgr.Instance.ShowTip("三", false, true);
            SeeTip("三");
            GameBoot.Seconds(3);
            var stay = UIMgr.Instance.popPanelList.OfType<PanelTip>().First(t => t.tipStr.text == "三");
            Assert.True(stay.shutterNode.activeSelf);
            Assert.True(stay.canvasGroup.blocksRaycasts);
            UIMgr.Instance.ClearTip();
            GameBoot.Frames(2);
            Assert.False(UIMgr.Instance.HasPopPanel<PanelTip>());

            UIMgr.Instance.ShowTip(TipType.Null);
            SeeTip("");
            lock (GameBoot.Log) Assert.DoesNotContain(GameBoot.Log, l => l.StartsWith("Error: GetTip"));
        }

        // A tip cleared while it animates and shown again keeps the new tip's fade: the old fade does not dim it; a
        // delayed tip on a panel with no shutter node fades in too.
        [Fact]
        public void ATipShownAgainWhileItAnimatesKeepsItsOwnFade()
        {
            GameBoot.Start();
            UIMgr.Instance.ShowTip("一");
            SeeTip("一");
            var tip = UIMgr.Instance.popPanelList.OfType<PanelTip>().First(t => t.tipStr.text == "一");
            GameBoot.Seconds(0.5f);
            UIMgr.Instance.ClearTip();
            GameBoot.Frames(2);
            UIMgr.Instance.ShowTip("二");
            SeeTip("二");
            Assert.Equal("二", tip.tipStr.text);
            GameBoot.Seconds(1.5f);
            Assert.Equal(1f, tip.canvasGroup.alpha);

            tip.shutterNode = null;
            tip.ShowTip("三", true, false, 0.5f);
            GameBoot.Seconds(0.8f);
            Assert.Equal(1f, tip.canvasGroup.alpha);
        }

        // Clearing all panels while one is still loading keeps that one from opening when it arrives.
        [Fact]
        public void ClearingAllPanelsStopsAPanelStillLoading()
        {
            GameBoot.Start();
            UIMgr.Instance.AddPanelAsync<PanelCheat>(null);
            UIMgr.Instance.ClearPopPanel(true);
            GameBoot.Frames(30);
            Assert.False(UIMgr.Instance.HasPopPanel<PanelCheat>());
        }

        // A world guide with no entity, at a world point, refreshed again as after a drag, keeps its arrow where it was.
        [Fact]
        public void AWorldGuideRefreshedAgainKeepsItsArrow()
        {
            GameBoot.Start();
            PanelGuide guide = null;
            UIMgr.Instance.AddPanelAsync<PanelGuide>(null, (panel, errorMsg) => (guide = panel).Init(new SpawnGuideData { guideType = GuideType.OpenSupplyGuide, arrowPosition = new Vector3(2, 100, 0) }));
            GameBoot.FramesUntil(() => guide != null, "the guide");
            var x = guide.arrow.localPosition.x;
            guide.RefreshGuide();
            Assert.Equal(x, guide.arrow.localPosition.x, 3);
        }

        // A chest item with no display (gold) is neither counted nor stepped through: the count shows the items
        // left to see and the next-step taps go through them and close the panel.
        [Fact]
        public void AChestItemWithNoDisplayIsSkipped()
        {
            var world = GameBoot.Start();
            world.world.GetExistingSystem<OpenChestSystem>().AppendOpenChestData(1); // tech points and two cards
            GameBoot.FramesUntil(() => world.entityManager.GetBuffer<OpenChestData>(world.singletonEntity)[0].state == OpenChestData.State.Opening, "the chest opened");
            world.entityManager.GetBuffer<BagItemData>(world.singletonEntity).Add(new BagItemData { itemType = ItemType.Currency, id = 0, count = 100, rarity = -1 });
            PanelOpenChest panel = null;
            GameBoot.FramesUntil(() => (panel = UIMgr.Instance.GetPopPanel<PanelOpenChest>()) != null && panel.goodsCountNode.activeSelf, "the chest panel");
            Assert.Equal("2", panel.goodsCountText.text);
            for (int i = 0; i < 4; i++)
            {
                GameBoot.FramesUntil(() => panel.panelShowBagItems.nextStepBtn.activeInHierarchy, "the next step button");
                GameBoot.Tap(panel.panelShowBagItems.nextStepBtn.transform);
            }
            Assert.True(panel.isClosed);
            lock (GameBoot.Log) Assert.DoesNotContain(GameBoot.Log, l => l.StartsWith("Exception:"));
        }

        // The rim on a screen taller than 9:20 sizes its top and bottom bars; at 9:16 no rim is made and the
        // switch-scene canvas is off.
        [Fact]
        public void RimOnlyOutsideNineTwentyToNineSixteen()
        {
            StandIn.Settings.ScreenHeight = 2520;
            try
            {
                GameBoot.Start();
                var rim = UIMgr.Instance.switchSceneCanvas.GetComponentInChildren<PanelScreenFitRim>();
                Assert.Equal(new[] { false, false, true, true }, rim.rimNodes.Select(n => n.gameObject.activeSelf));
                Assert.Equal(60f, rim.rimNodes[2].sizeDelta.y, 3);
            }
            finally { StandIn.Settings.ScreenHeight = 1920; }
            GameBoot.Start();
            Assert.False(UIMgr.Instance.switchSceneCanvasNode.activeSelf);
            Assert.Null(UIMgr.Instance.switchSceneCanvas.GetComponentInChildren<PanelScreenFitRim>(true));
        }

        // HideOutOfMaskItem takes the content again at Refresh after a child was destroyed, and hides the child
        // left when it scrolls out of the mask.
        [Fact]
        public void HideOutOfMaskItemRefreshesAfterAChildIsDestroyed()
        {
            StandIn.Engine.Reset();
            RectTransform Rect(string name, Transform parent)
            {
                var rect = new GameObject(name).AddComponent<RectTransform>();
                rect.SetParent(parent);
                return rect;
            }
            var scroll = Rect("Scroll", null).gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
            var mask = Rect("Mask", scroll.transform).gameObject.AddComponent<UnityEngine.UI.Mask>();
            scroll.content = Rect("Content", mask.transform);
            var gone = Rect("Gone", scroll.content);
            var kept = Rect("Kept", scroll.content);
            var hide = scroll.gameObject.AddComponent<Fenleno.UI.HideOutOfMaskItem>();
            hide.Refresh();
            Object.Destroy(gone.gameObject);
            GameBoot.Frames(1);

            hide.Refresh();
            kept.localPosition = new Vector3(0f, 500f, 0f);
            scroll.onValueChanged.Invoke(Vector2.zero);
            Assert.Equal(Vector3.zero, kept.localScale);
        }

        static PanelCheat OpenCheat()
        {
            UIMgr.Instance.AddPanelAsync<PanelCheat>(null);
            GameBoot.FramesUntil(() => UIMgr.Instance.HasPopPanel<PanelCheat>(), "the cheat panel");
            return UIMgr.Instance.GetPopPanel<PanelCheat>();
        }

        // The texts of the tips on screen (the game may show its own tips at the same time).
        static void SeeTip(string text) => GameBoot.FramesUntil(() => Tips().Contains(text), "the tip \"" + text + "\"");

        static string[] Tips() => UIMgr.Instance.popPanelList.OfType<PanelTip>().Where(t => !t.isClosed).Select(t => t.tipStr.text).ToArray();

        static int StagesReady() { lock (GameBoot.Log) return GameBoot.Log.Count(l => l == "EnterNewStageSystem 新关卡准备完毕"); }

        static int WorkersOfLevel(int level) => GameBoot.All<WorkerData>().Count(e => GameBoot.Get<LevelData>(e).level == level);

        static void Tap(PanelCheat cheat, string button) => GameBoot.Tap(cheat.transform.Find(button));
    }
}
