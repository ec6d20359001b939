using Fenleno.Data;
using Torrevan.Data.Config;
using Torrevan.ECS;
using Torrevan.UI;
using UnityEngine;
using Xunit;

namespace Torrevan.Tests
{
    public class GSGameTests
    {
        // The in-game screen's buy-worker button, tapped on the screen of the running game: with enough gold the
        // base field places a worker crate and takes its cost; with too little it places none and shows the tip.
        [Fact]
        public void BuyWorkerButtonPlacesACrateOrShowsTheGoldTip()
        {
            var world = GameBoot.Start();
            // The base field fills the free worker slots with crates in the first frames.
            GameBoot.Seconds(1);
            var button = Object.FindObjectOfType<GSGame>().content.transform.Find("BuyWorkerButton");
            var crates = world.entityManager.CreateEntityQuery(typeof(SupplyData));

            // Room for one more worker: the base field first fills new slots with the crates it holds back.
            var stageData = world.GetSingleton<StageData>();
            stageData.maxWorkerSlotCount += world.GetSingletonWithEntityQuery<BaseFieldData>().curHoldSpawnWorkerSupplyCount + 1;
            world.SetSingleton(stageData);
            SetGold(world, BigNumber.Parse("1e9"));
            int count = crates.CalculateEntityCount();
            int spawned = world.GetSingletonWithEntityQuery<BaseFieldData>().spawnedWorkerCount;
            Tap(button);
            GameBoot.Frames(5);
            Assert.Equal(count + 1, crates.CalculateEntityCount());
            Assert.Equal(spawned + 1, world.GetSingletonWithEntityQuery<BaseFieldData>().spawnedWorkerCount);
            Assert.True(world.GetSingleton<BagData>().gold < BigNumber.Parse("1e9"));

            SetGold(world, 0);
            Tap(button);
            GameBoot.Frames(5);
            Assert.Equal(count + 1, crates.CalculateEntityCount());
            var tip = UIMgr.Instance.GetPopPanel<PanelTip>();
            Assert.NotNull(tip);
            Assert.Equal(world.cfgData.GetTip(TipType.SpawnWorkerSupplyNotEnoughGold), tip.tipStr.text);
        }

        static void SetGold(TorrevanWorld world, BigNumber gold)
        {
            var bagData = world.GetSingleton<BagData>();
            bagData.gold = gold;
            bagData.isCurrencyDirty = true;
            world.SetSingleton(bagData);
            GameBoot.Frames(5);
        }

        // A tap at the button's place (overlay canvas: world position = screen pixels).
        static void Tap(Transform uiObject)
        {
            var p = uiObject.position;
            StandIn.Touchscreen.Tap(new Vector2(p.x, p.y));
            GameBoot.Frames(2);
        }
    }
}
