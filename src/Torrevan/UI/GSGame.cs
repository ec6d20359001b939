using System.Collections.Generic;
using Torrevan.Data.Config;
using Torrevan.ECS;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Utils;

namespace Torrevan.UI
{
    /// <summary>
    /// The in-game screen on the ThemeMain canvas. Once the world is ready it opens the currency
    /// bar and shows the buy-worker and cards buttons, then opens each panel when the world state
    /// that panel shows comes up.
    /// </summary>
    public class GSGame : PanelBase
    {
        /// <summary>
        /// Holds the buttons; hidden until OnInitFinish, since their handlers read the world.
        /// </summary>
        public GameObject content;

        /// <summary>
        /// Covers the screen from scene load. It fills its own text on config load finish and is
        /// hidden once the world is ready.
        /// </summary>
        public PanelLoadShutter loadShutter;

        /// <summary>
        /// The next worker's gold cost, on the buy-worker button.
        /// </summary>
        public Text buyWorkerCostText;

        private bool isInitFinish;
        private bool isTrySpawnWorker;

        /// <summary>
        /// Panel types requested and not closed yet. The states they show last many frames, so
        /// each panel opens once per occurrence.
        /// </summary>
        private readonly HashSet<System.Type> openPanelTypes = new HashSet<System.Type>();

        /// <summary>
        /// Broadcast over the canvas by UIMgr when the world has finished init.
        /// </summary>
        public void OnInitFinish()
        {
            isInitFinish = true;
            loadShutter.SetVisible(false);
            content.SetActive(true);
            Singleton<UIMgr>.Instance.AddPanelAsync<PanelCurrency>();
            RefreshBuyWorkerCost(true);
        }

        public void OnBuyWorkerBtnClick()
        {
            // The base field system checks gold, then slots, on its next update; Update reads the
            // result back for the tip.
            var baseFieldEntity = TorrevanWorld.GetSingletonEntityWithEntityQuery<BaseFieldData>();
            var baseFieldData = EntityManager.GetComponentData<BaseFieldData>(baseFieldEntity);
            baseFieldData.manualSpawnWorkerState = BaseFieldData.ManualSpawnWorkerState.TrySpawn;
            EntityManager.SetComponentData(baseFieldEntity, baseFieldData);
            isTrySpawnWorker = true;
        }

        public void OnCardsBtnClick()
        {
            Singleton<UIMgr>.Instance.AddPanelAsync<PanelCards>(null, (panel, errorMsg) =>
            {
                panel.Init();
            });
        }

        private void Update()
        {
            if (!isInitFinish || TorrevanWorld == null || !TorrevanWorld.IsPlaying) return;

            // A stage that is loading has no base field yet.
            if (TorrevanWorld.GetSingleton<StageData>().IsInteractive)
                RefreshBuyWorkerCost();

            if (isTrySpawnWorker)
            {
                // A fail state lasts one system update, so it is seen here exactly once.
                var baseFieldData = TorrevanWorld.GetSingletonWithEntityQuery<BaseFieldData>();
                if (baseFieldData.manualSpawnWorkerState != BaseFieldData.ManualSpawnWorkerState.TrySpawn)
                {
                    isTrySpawnWorker = false;
                    if (baseFieldData.manualSpawnWorkerState == BaseFieldData.ManualSpawnWorkerState.FailNoEnoughGold)
                    {
                        Singleton<UIMgr>.Instance.ShowTip(TipType.SpawnWorkerSupplyNotEnoughGold);
                    }
                    else if (baseFieldData.manualSpawnWorkerState == BaseFieldData.ManualSpawnWorkerState.FailNoSlot)
                    {
                        Singleton<UIMgr>.Instance.ShowTip(TipType.SpawnWorkerSupplyReachUpperLimit);
                    }
                }
            }

            // The chest panel shows the bag items the chest system put out when it marked the head
            // of the queue Opening; closing the panel removes that head.
            var openChestDatas = EntityManager.GetBuffer<OpenChestData>(TorrevanWorld.singletonEntity);
            if (openChestDatas.Length > 0 && openChestDatas[0].state == OpenChestData.State.Opening)
            {
                OpenPanelOnce<PanelOpenChest>((panel, errorMsg) =>
                {
                    panel.Init();
                });
            }

            // Both panels advance the pass-stage animation when they close.
            var stageData = TorrevanWorld.GetSingleton<StageData>();
            if (stageData.passStageAnimState == StageData.PassStageAnimState.ShowNewStageUI)
            {
                OpenPanelOnce<PanelNewStage>(null);
            }
            else if (stageData.passStageAnimState == StageData.PassStageAnimState.ShowUnlockCards)
            {
                OpenPanelOnce<PanelCardUnlock>(null);
            }

            // The reward panel sets the chosen reward state; the AFK system pays it out.
            if (TorrevanWorld.GetSingleton<AFKData>().rewardState == AFKData.RewardState.WaitForGet)
            {
                OpenPanelOnce<PanelAFKReward>(null);
            }

            // A guide marked Opened keeps others waiting; its panel closes itself once the guide
            // is Triggered.
            var spawnGuideDatas = EntityManager.GetBuffer<SpawnGuideData>(TorrevanWorld.singletonEntity);
            for (int i = 0; i < spawnGuideDatas.Length; i++)
            {
                var spawnGuideData = spawnGuideDatas[i];
                if (spawnGuideData.state == SpawnGuideData.State.ReadyToOpen)
                {
                    spawnGuideData.state = SpawnGuideData.State.Opened;
                    spawnGuideDatas[i] = spawnGuideData;
                    Singleton<UIMgr>.Instance.AddPanelAsync<PanelGuide>(null, (panel, errorMsg) =>
                    {
                        panel.Init(spawnGuideData);
                    });
                }
            }
        }

        /// <summary>
        /// Redraws the cost on a forced call or when a spawn system marked the base field dirty, then
        /// clears the flag.
        /// </summary>
        private void RefreshBuyWorkerCost(bool isForce = false)
        {
            var baseFieldEntity = TorrevanWorld.GetSingletonEntityWithEntityQuery<BaseFieldData>();
            var baseFieldData = EntityManager.GetComponentData<BaseFieldData>(baseFieldEntity);
            if (baseFieldData.isSpawnWorkerDataDirty || isForce)
            {
                buyWorkerCostText.text = TorrevanWorld.world.GetExistingSystem<BaseFieldManuallySpawnSupplySystem>().GetSpawnWorkerGoldCost(baseFieldData).ToString();
                baseFieldData.isSpawnWorkerDataDirty = false;
                EntityManager.SetComponentData(baseFieldEntity, baseFieldData);
            }
        }

        /// <summary>
        /// The close callback is set before the panel opens, since a panel may close while it
        /// opens (PanelCardUnlock with no card to show); the panel is filled after it opens.
        /// </summary>
        private void OpenPanelOnce<T>(UIMgr.CreateCallback<T> postOpenCallback) where T : PanelBase
        {
            if (!openPanelTypes.Add(typeof(T))) return;

            Singleton<UIMgr>.Instance.AddPanelAsync<T>((panel, errorMsg) =>
            {
                panel.SetCloseCallback(() =>
                {
                    openPanelTypes.Remove(typeof(T));
                });
            }, postOpenCallback);
        }
    }
}
