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
        // base field places a worker crate and takes its cost (the currency bar shows the gold left); with too little
        // it places none and shows the tip.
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
            GameBoot.SetGold(BigNumber.Parse("1e9"));
            GameBoot.Frames(5);
            int count = crates.CalculateEntityCount();
            int spawned = world.GetSingletonWithEntityQuery<BaseFieldData>().spawnedWorkerCount;
            GameBoot.Tap(button);
            GameBoot.Frames(5);
            Assert.Equal(count + 1, crates.CalculateEntityCount());
            Assert.Equal(spawned + 1, world.GetSingletonWithEntityQuery<BaseFieldData>().spawnedWorkerCount);
            // The base field plays its open clip for the crate; a display update meanwhile leaves it running.
            var baseField = GameBoot.All<BaseFieldData>()[0];
            var animator = ((Torrevan.Display.BaseFieldDisplayer)world.entityController.GetDisplayer(baseField)).animator;
            Assert.Equal("AM_Open", animator.StandInStateName);
            world.entityController.UpdateDisplayer(baseField);
            Assert.Equal("AM_Open", animator.StandInStateName);
            Assert.True(world.GetSingleton<BagData>().gold < BigNumber.Parse("1e9"));
            // The currency bar shows the bag's gold.
            Assert.Equal(world.GetSingleton<BagData>().gold.ToString(), UIMgr.Instance.GetPopPanel<PanelCurrency>().goldText.text);

            GameBoot.SetGold(0);
            GameBoot.Frames(5);
            GameBoot.Tap(button);
            GameBoot.Frames(5);
            Assert.Equal(count + 1, crates.CalculateEntityCount());
            var tip = UIMgr.Instance.GetPopPanel<PanelTip>();
            Assert.NotNull(tip);
            Assert.Equal(world.cfgData.GetTip(TipType.SpawnWorkerSupplyNotEnoughGold), tip.tipStr.text);
        }
    }
}
