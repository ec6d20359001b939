/*
 * Renders the floating UI above a building: level, upgrade cost and level gain, gold per cycle, a
 * production countdown arc, level progress bars, and manual/auto and reward icons. UpdateDisplay
 * reads building, level, cell, grid and type data and asks bnuildingManuallyUpgradeSystem for the
 * gold cost of the next upgrade. LateUpdate drives the countdown and icons each frame. When the
 * bag reports a currency change, it also refreshes the level range and the button sprite, then
 * calls UpdateDisplay. Player actions only set state enums on BuildingData for ECS systems to act
 * on. CalculateUpgrade checks whether the building's card can reach the auto level with the cards
 * and tech points held.
 */
using Torrevan.ECS;
using UnityEngine;
using TMPro;
using Unity.Mathematics;
using Fenleno.Utils;
using Torrevan;
using Torrevan.UI;
using Fenleno.Data;
using Torrevan.Data.Enum;
using Torrevan.Data.Config;
using Unity.Entities;

namespace Torrevan.Display
{
    public class BuildingUiDisplayer : DisplayerBase
    {
        private BuildingManuallyUpgradeSystem bnuildingManuallyUpgradeSystem;
        public Transform produceGoldNode;
        public Transform levelUPNode;
        public SpriteRenderer spriteRendererCountdown;
        public TextMeshPro level;
        public TextMeshPro levelUpText;
        public TextMeshPro levelUpCost;
        public TextMeshPro produceGoldCount;
        public SpriteRenderer levelUpBt;
        public SpriteRenderer levelProgressBar;
        public SpriteRenderer levelPreviewProgressBar;
        /// <summary>
        /// Set only in LateUpdate when currency is dirty; until then levelHeighest stays zero and
        /// UpdateDisplay leaves the progress bars alone.
        /// </summary>
        int levelHeighest;
        int levelNum;
        public SpriteRenderer rewardIcon;//奖励的ICON
        public SpriteRenderer autoIcon;

        public GameObject canUpgreadeIcon;
        public Sprite auto;
        public Sprite manual;
        public Sprite goldEnough;
        public Sprite goldNotEnough;
        public override void InitEntity(Entity entity)
        {
            // The upgrade system is looked up from the world on every entity bind, so InitWorld
            // must already have set torrevanWorld.
            bnuildingManuallyUpgradeSystem = torrevanWorld.world.GetExistingSystem<BuildingManuallyUpgradeSystem>();
            base.InitEntity(entity);
        }
        public void SetParent(Transform parent)
        {
            Transform trans = transform;
            trans.SetParent(parent);
            trans.localScale = Vector3.one;
            trans.localPosition = Vector3.zero;
        }
        public override void UpdateDisplay()
        {
            if (!IsWorldPlaying())
                return;
            BuildingData buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            LevelData levelData = torrevanWorld.entityManager.GetComponentData<LevelData>(entity);
            CellPosData cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);
            GridData gridData = torrevanWorld.entityManager.GetComponentData<GridData>(torrevanWorld.singletonEntity);
            EntityTypeData entityTypeData = torrevanWorld.entityManager.GetComponentData<EntityTypeData>(entity);
            BagData bagData = torrevanWorld.GetSingleton<BagData>();
            // Cost and level gain depend on the gold held as well as the building and its level;
            // the third output is discarded.
            bnuildingManuallyUpgradeSystem.GetUpgradeGoldCost(bagData.gold, levelData, entityTypeData, buildingData, out BigNumber cost, out int addLevel, out _);
            levelUpCost.text = cost.ToString();
            levelUpText.text = $"+{addLevel}";
            level.text = levelData.level.ToString();
            

            produceGoldCount.text = $"+{buildingData.goldCount}";

            // Example: highest 20 and levelNum 10 give levelDis 10, so level 15 gives progress (15
            // - 10) / 10 = 0.5, and an addLevel of 2 puts the preview bar at 0.7.
            if (levelHeighest != 0)
            {
                float levelDis = levelHeighest - levelNum;
                float progress = (levelData.level - levelDis)/levelNum;
                levelProgressBar.material.SetFloat(shaderPropertyProgress, progress);
                levelPreviewProgressBar.material.SetFloat(shaderPropertyProgress,(float)addLevel/levelNum+progress);
            }

            if (entityTypeData.entityType == EntityType.MineField)
            {
                // Mine fields in the right half of the grid get both nodes mirrored by negating x
                // scale; the x > 0 test makes this happen once instead of toggling each call.
                // Example: with 8 columns, column 5 flips and column 4 does not.
                if (cellPosData.col > gridData.columnCount/2&&produceGoldNode.localScale.x>0)
                {
                    produceGoldNode.localScale = new Vector3(-produceGoldNode.localScale.x,
                        produceGoldNode.localScale.y, produceGoldNode.localScale.z);
                    levelUPNode.localScale = new Vector3(-levelUPNode.localScale.x, levelUPNode.localScale.y,
                        levelUPNode.localScale.z);
                }

            }
        }
        /// <summary>
        /// Shader property IDs are cached once so material updates skip the string lookup.
        /// </summary>
        private static readonly int shaderPropertyArc = Shader.PropertyToID("_Arc2");
        private static readonly int shaderPropertyProgress = Shader.PropertyToID("_Progress");
        private void LateUpdate()
        {
            if (!IsWorldPlaying())
                return;
            // While the stage is not interactive, nothing in the building UI updates.
            if (!torrevanWorld.GetSingleton<StageData>().IsInteractive)
                return;
            TimerData timerData = torrevanWorld.entityManager.GetComponentData<TimerData>(entity);
            // Example: elapsed 3 of duration 12 gives factor 0.25, so the countdown arc is (1 -
            // 0.25) * 360 = 270 degrees.
            float factor = timerData.elapsed / timerData.duration;
            BagData bagData = torrevanWorld.GetSingleton<BagData>();
            spriteRendererCountdown.material.SetFloat(shaderPropertyArc, (1 - factor) * 360);
            BuildingData buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            
            if (buildingData.produceState == BuildingData.ProduceState.Manual)
            {
                autoIcon.sprite = manual;
                // Only WaitForGet and NoReward change the reward icon; any other reward state
                // leaves its visibility as it was.
                if (buildingData.rewardState == BuildingData.RewardState.WaitForGet)
                {
                    rewardIcon.gameObject.SetActive(true);
                }
                else if (buildingData.rewardState == BuildingData.RewardState.NoReward)
                {
                    rewardIcon.gameObject.SetActive(false);
                }
                // The can-upgrade badge is evaluated only in manual mode; auto mode always hides
                // it below.
                canUpgreadeIcon.SetActive(CalculateUpgrade());
            }
            else if (buildingData.produceState == BuildingData.ProduceState.Auto)
            {
                rewardIcon.gameObject.SetActive(false);
                canUpgreadeIcon.SetActive(false);
                autoIcon.sprite = auto;
            }
            if (bagData.isCurrencyDirty)
            {
                // BuildingData is read again here. The config chain goes from building config (by
                // type and id) to advance config (by advanceID and current level), which gives the
                // level range for the progress bars.
                BuildingData buildingData1 = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
                LevelData levelData = torrevanWorld.entityManager.GetComponentData<LevelData>(entity);
                EntityTypeData entityTypeData = torrevanWorld.entityManager.GetComponentData<EntityTypeData>(entity);
                BuildingCfgData buildingCfgData =
                    torrevanWorld.cfgData.GetBuildingCfgData(entityTypeData.entityType, buildingData1.id);
                BuildingAdvanceCfgData buildingAdvanceCfgData =
                    torrevanWorld.cfgData.GetBuildingAdvanceData(buildingCfgData.advanceID, levelData.level);
                levelHeighest = buildingAdvanceCfgData.highestLevel;
                levelNum = buildingAdvanceCfgData.levelNum;
                bnuildingManuallyUpgradeSystem.GetUpgradeGoldCost(bagData.gold,levelData,entityTypeData,buildingData1,out BigNumber cost,out _,out _);
                // BigNumber comparison: the button shows the not-enough sprite only when gold is
                // strictly below the cost.
                if (bagData.gold < cost)
                {
                    levelUpBt.sprite = goldNotEnough;
                }
                else
                {
                    levelUpBt.sprite = goldEnough;
                }
                
                // Calling UpdateDisplay after the range refresh lets the progress bars use the new
                // levelHeighest and levelNum.
                UpdateDisplay();
            }
            
            
        }
        
        //button点击升级 检测是否能升级
        private void OnClick()
        {
            TryUpgrade();
        }


        //尝试升级
        public void TryUpgrade()
        {
            BuildingData buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            // A request is set only from Idle, so repeated clicks do not overwrite a request that
            // is already pending.
            if (buildingData.manualUpgradeBuildingState == BuildingData.ManualUpgradeBuildingState.Idle)
            {
                    buildingData.manualUpgradeBuildingState = BuildingData.ManualUpgradeBuildingState.TryUpgrade;
                    torrevanWorld.entityManager.SetComponentData<BuildingData>(entity, buildingData);
            }
        }

        public void OpenCardUpgradePanel()
        {
            BuildingData buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            // The card is found through the building config looked up as a MineField, whatever
            // this entity's type.
            BuildingCfgData buildingCfgData =
                torrevanWorld.cfgData.GetBuildingCfgData(EntityType.MineField, buildingData.id);
            CardCfgData cardCfgData = torrevanWorld.cfgData.GetCardCfgData(buildingCfgData.cardId, buildingCfgData.cardRarity);
            if (buildingData.produceState == BuildingData.ProduceState.Manual)
            {
                // The panel loads asynchronously and is kept across scene switches; the callback
                // opens it and then initializes it with the card config and this entity.
                UIMgr.Instance.AddPanelAsync<PanelCardUpgrade>(null, (panel, erroMsg) =>
                {
                    panel.Open(true);
                    panel.Init(cardCfgData, entity);

                }, isReleaseWhenSwitchScene:false);
             
            }
        }

        public void GetGoldManual()
        {
            
            BuildingData buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            // Only WaitForGet moves to Get, so further clicks do nothing until the reward state
            // returns to WaitForGet.
            if (buildingData.rewardState == BuildingData.RewardState.WaitForGet)
            {
                buildingData.rewardState= BuildingData.RewardState.Get;
                torrevanWorld.entityManager.SetComponentData<BuildingData>(entity, buildingData);
            }
        }

        /// <summary>
        /// Returns false when the building's card is not owned (count 0 and level 0 or below). It
        /// returns true when the card level already reaches mineFieldCardAutoLevel. Otherwise it
        /// returns true only if the summed card count and tech-point cost of every level step up to
        /// that auto level fit within the bag.
        /// </summary>
        public bool CalculateUpgrade()
        {
            bool canUpgrade = false;
            BagData bagData = torrevanWorld.GetSingleton<BagData>();
            BuildingData buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            BuildingCfgData buildingCfgData =
                torrevanWorld.cfgData.GetBuildingCfgData(EntityType.MineField, buildingData.id);
            CardCfgData cardCfgData = torrevanWorld.cfgData.GetCardCfgData(buildingCfgData.cardId, buildingCfgData.cardRarity);
            BagItemData bagItemData = new BagItemData
            {
                itemType = cardCfgData.itemType,
                id = cardCfgData.id,
                rarity = cardCfgData.rarity,
            };
            // The template only identifies the item; the bag returns its stored record with the
            // real count and level.
            bagItemData = bagData.GetBagItemData(torrevanWorld.entityManager, bagItemData);
            if (bagItemData.count == 0 && bagItemData.level <= 0)
                return false;
            int cardCanUpgradeLevel = buildingData.mineFieldCardAutoLevel - bagItemData.level;
			int tmpCount = 0;
			BigNumber tmpCost = 0;
			if (cardCanUpgradeLevel > 0)
            {
	            // Example: card level 2 and auto level 4 sum the costs of levels 2 and 3; counts
	            // of 5 and 10 need at least 15 cards held.
	            for (int i = bagItemData.level; i < buildingData.mineFieldCardAutoLevel; i++)
	            {
		            torrevanWorld.cfgData.GetCardUpgradeCount(bagItemData.rarity,i, out int count, out var cost);
					tmpCount += count;
		            tmpCost += cost;
	            }

                if ((BigNumber)tmpCount <= bagItemData.count && tmpCost <= bagData.techPoint)
                {
					canUpgrade = true;
				}
			}
            else
            {
				canUpgrade = true;
			}
            return canUpgrade;
        }
    }

}
