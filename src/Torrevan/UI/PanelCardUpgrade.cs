/*
 * Shows a card's details and its upgrade state. Refresh reads the player's bag entry for the card
 * and fills in name, rarity and level. It then shows either the current and next-level effect with
 * an upgrade cost, or a not-found preview. For placement cards, marked by a negative buffId, it
 * also checks the ECS buildings and mine wells to show whether the card is placed, on auto, or
 * unused. An upgrade is requested by appending a TryUpgrade entry to the CardUpgradeData buffer on
 * the singleton entity. LateUpdate then reads the last entry each frame, reacts to its state and
 * removes it. Init must run before Refresh, since every lookup reads cardCfgData.
 */
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.UI
{
    /// <summary>
    /// 卡牌详情弹板
    /// Panel-CardUpgrade
    /// </summary>
    public class PanelCardUpgrade : PanelBase
    {
        public Image titleIcon;
        public ItemCard itemCard1;
        public ItemCard itemCard2;
        private CardCfgData cardCfgData;
        public Text cardNameText;
        public Text levelText;
        public Text cardDescText;
        public Image tagRarityIcon1;
        public Image tagRarityIcon2;
        public Text tagRarityText;
        public Text tagRarityText2;
        public GameObject upgradeProfit;
        public Text buffEffectTitleText;
        public Text upgardeProfitText1;
        public Text upgardeProfitText2;
        public GameObject notFoundProfit;
        public Text notFoundProfitText;
        public GameObject upgradeBt;
        public Text upgradeText;
        public GameObject autoBt;
        public Text autoLongText;
        public Text techNumText;
        public GameObject notFoundTipText;
        
        /// <summary>
        /// 水暖电的放置卡需要显示的内容
        /// </summary>
        public GameObject buildingProduceStateNode;
        public GameObject auto;
        public Text autoNodeText;
        public Text autoOnText;
        public GameObject manual;
        public Text manualNodeText;
        public Text manualText;
        public GameObject notUse;
        public Text notUseText;
        public Text openChestText;
        
        public GameObject upgradeSuccess;
        public Text cardNameText2;
        public Text permanentBoostText;
        public Text tapToCloseText;
        public Text upgradeSuccessLevelText;
        public Text upgradeSuccessProfitText;

        
        /// <summary>
        /// The player's stored entry for this card. Refresh reloads it, and UpgradeBtClick sends it
        /// unchanged with the upgrade request.
        /// </summary>
        private BagItemData bagItemData;
        /// <summary>
        /// Entity.Null unless Init received a building. When set, it selects the auto/upgrade
        /// branch in Refresh, and AutoBtClick writes to it.
        /// </summary>
        public Entity buildEntity;
        /// <summary>
        /// Level at which the placed card's building can switch to auto, set by IsCardInStage. A
        /// value of -1 means no matching mine field was found.
        /// </summary>
        private int buildingAutoLevel;
        
        private NativeArray<MineWellsData> mineWellsDataArray;
        private NativeArray<BuildingData> buildingDataArray;
        private NativeArray<Entity> entityBuildingDataArray;
        private EntityQuery mineWellsDataQuery;
        private EntityQuery buildingDataQuery;

        public Image upgradeBtImage;
        public Sprite upgradeEnoughSprite;
        public Sprite upgradeNotEnoughSprite;

        protected override bool InitTransform()
        {
            // Both queries are created once and reused by IsCardInStage and CalculateAuto.
            buildingDataQuery=TorrevanWorld.entityManager.CreateEntityQuery(typeof(BuildingData));
            mineWellsDataQuery=TorrevanWorld.entityManager.CreateEntityQuery(typeof(MineWellsData));
            return base.InitTransform();
        }

        public override void OnLanguageChange()
        {
            base.OnLanguageChange();
            // Refresh needs cardCfgData, so before Init only the fixed labels are updated.
            if (cardCfgData!=null)
            {
                Refresh();
            }
            upgradeText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsUpgrade);
            autoNodeText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsAutoShort);
            manualNodeText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsAutoShort);
            autoLongText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsAutoLong);
            autoOnText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsAutoOn);
            notUseText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsNoMineshaft);
            openChestText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsLockedOpenChest);
            permanentBoostText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsPermanentBoost);
            tapToCloseText.text = TorrevanWorld.cfgData.GetTip(TipType.TapToContinue);
        }

        /// <summary>
        /// entity仅在放置界面打开详情的时候需要 此时显示的是放置门/魔法井的内容
        /// </summary>
        public void Init(CardCfgData data, Entity entity = new Entity())
        {
            cardCfgData = data;
            buildEntity = entity;
            // Hides any success overlay left over from a previously shown card.
            upgradeSuccess.SetActive(false);
            Refresh();
        }

        public void Refresh()
        {
            itemCard1.Init(cardCfgData, ItemCard.Usage.Upgrade);
            itemCard2.Init(cardCfgData, ItemCard.Usage.Upgrade);
            ResMgr.Instance.LoadSpriteAsync(cardCfgData.TagIcon, tagRarityIcon1);
            ResMgr.Instance.LoadSpriteAsync(cardCfgData.TagIcon, tagRarityIcon2);
            ResMgr.Instance.LoadSpriteAsync(cardCfgData.upgradeTitleIcon,titleIcon);
            BagData bagData = TorrevanWorld.GetSingleton<BagData>();
            // A key holding only type, id and rarity. GetBagItemData's result replaces it and
            // supplies the count and level used below.
            bagItemData = new BagItemData()
            {
                itemType=cardCfgData.itemType,
                id=cardCfgData.id,
                rarity = cardCfgData.rarity,
            };
            bagItemData = bagData.GetBagItemData(TorrevanWorld.entityManager, bagItemData);
            levelText.text = string.Format(TorrevanWorld.cfgData.GetTip(TipType.LevelText), bagItemData.level);
            cardNameText.text = TorrevanWorld.cfgData.GetItemString(cardCfgData.NameKey);
            cardNameText2.text = TorrevanWorld.cfgData.GetItemString(cardCfgData.NameKey);
            tagRarityText.text = TorrevanWorld.cfgData.GetItemString(cardCfgData.RarityKey);
            tagRarityText2.text = tagRarityText.text;
            // Rebuilds the tag layouts now, so the rarity icons fit the new text in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(tagRarityIcon1.rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(tagRarityIcon2.rectTransform);
            cardDescText.text = TorrevanWorld.cfgData.GetItemString(cardCfgData.DescKey);
            buffEffectTitleText.text =
                TorrevanWorld.cfgData.GetItemString(TorrevanWorld.cfgData.GetBuffCfgData(cardCfgData.buffId).BuffTypeKey);

            // The card counts as found if the player holds copies or it has a level above zero.
            // Otherwise the level-1 effect is previewed and the upgrade button is hidden.
            if (bagItemData.count!=0||bagItemData.level>0)
            {
                TorrevanWorld.cfgData.GetCardUpgradeCount(bagItemData.rarity, bagItemData.level,out int upgradeCount, out BigNumber upgradeTechNum);
                upgradeProfit.SetActive(true);
                upgardeProfitText1.text = GetCardBuffEffectString(bagItemData.level);
                upgardeProfitText2.text = GetCardBuffEffectString(bagItemData.level + 1);
                notFoundProfit.SetActive(false);
                techNumText.text = upgradeTechNum.ToString();
                upgradeBt.SetActive(true);
                notFoundTipText.SetActive(false);
                // The button stays visible either way, and only its sprite shows whether both the
                // card count and the tech points reach the cost. Example: holding 3 cards against
                // a cost of 5 shows the not-enough sprite even with plenty of tech points.
                if (bagItemData.count < (BigNumber)upgradeCount || bagData.techPoint < upgradeTechNum)
                {
                    upgradeBtImage.sprite = upgradeNotEnoughSprite;
                }
                else
                {
                    upgradeBtImage.sprite = upgradeEnoughSprite;
                }
            }
            else
            {
                upgradeProfit.SetActive(false);
                notFoundProfit.SetActive(true);
                notFoundProfitText.text = GetCardBuffEffectString(1);
                upgradeBt.SetActive(false);
                notFoundTipText.SetActive(true);
            }

            // All placement-state nodes start hidden, so only the branches below decide which ones
            // appear.
            autoBt.SetActive(false);
            auto.SetActive(false);
            manual.SetActive(false);
            notUse.SetActive(false);
            
            if (cardCfgData.buffId<0)
            {
                //放置卡
                buildingProduceStateNode.SetActive(true);
                // Called here for its side effect of setting buildingAutoLevel. Its result is
                // checked again further down.
                IsCardInStage();
                // An inactive notFoundTipText means the found branch above ran.
                if (!notFoundTipText.activeSelf)
                {
                    // With a building entity and a known auto level, the card's level decides the
                    // view. At or above the auto level, the auto button replaces the upgrade
                    // button and only the current effect is shown. Example: auto level 3 and card
                    // level 4 shows the auto button, while card level 2 keeps the upgrade view.
                    if (buildingAutoLevel!=-1&&buildEntity!=Entity.Null)
                    {
                        if (buildingAutoLevel<=bagItemData.level)
                        {
                            upgradeBt.SetActive(false);
                            autoBt.SetActive(true);
                            upgradeProfit.SetActive(false);
                            notFoundProfit.SetActive(true);
                            notFoundProfitText.text = GetCardBuffEffectString(bagItemData.level);
                        }
                        BuildingData buildingData = TorrevanWorld.entityManager.GetComponentData<BuildingData>(buildEntity);
                        // The auto badge follows this building's own state. In the other branches,
                        // CalculateAuto checks the first matching building.
                        if (buildingData.produceState == BuildingData.ProduceState.Auto)
                        {
                            auto.SetActive(true);
                        }
                        
                    }
                    else
                    {
                        auto.SetActive(CalculateAuto());
                    }
                }
                else
                {
                    auto.SetActive(CalculateAuto());
                }
                // When the card is not on auto, a card present in the stage shows the manual node,
                // labelled with the level needed for auto. Otherwise the card is marked as unused.
                if (!auto.activeSelf)
                {
                    bool cardInStage = IsCardInStage();
                    if (cardInStage)
                    {
                        manual.SetActive(true);
                        manualText.text = string.Format(TorrevanWorld.cfgData.GetTip(TipType.LevelText), buildingAutoLevel);
                    }
                    else
                    {
                        notUse.SetActive(true);
                    }
                }
            }
            else
            {
                buildingProduceStateNode.SetActive(false);
            }
        }
        
        //在阶段内指定层级的放置门比如井里有某个卡牌
        //调卡牌放置门的放置门的放置逻辑之前 需要向玩家提供信息
        public bool IsCardInStage()
        {
            // Reset first, so a miss leaves -1.
            buildingAutoLevel = -1;
            mineWellsDataArray = mineWellsDataQuery.ToComponentDataArray<MineWellsData>(Allocator.Temp);
            buildingDataArray = buildingDataQuery.ToComponentDataArray<BuildingData>(Allocator.Temp);
            // Walks the stage's mine fields and maps each to its card. For a field matching this
            // card's id and rarity, the auto level comes from the live MineWellsData with that
            // field id, or else from a BuildingData with that id. A matching field with no live
            // entity lets the loop go on to the next field.
            var mineFields = TorrevanWorld.cfgData.stageCfgData.layers.mineFieldIdList;
            for (var i = 0; i < mineFields.Count; i++)
            {
                var mineFieldCfgData = TorrevanWorld.cfgData.GetBuildingCfgData(EntityType.MineField, mineFields[i]);
                var mineFieldCarCfgData =
                    TorrevanWorld.cfgData.GetCardCfgData(mineFieldCfgData.cardId, mineFieldCfgData.cardRarity);
                if (cardCfgData.id == mineFieldCarCfgData.id && cardCfgData.rarity == mineFieldCarCfgData.rarity)
                {
                    for (int j = 0; j < mineWellsDataArray.Length; j++)
                    {
                        MineWellsData mineWellsData = mineWellsDataArray[j];
                        if (mineWellsData.mineWellsId==mineFieldCfgData.id)
                        {
                            buildingAutoLevel = mineWellsData.mineFieldCardAutoLevel;
                            return true;
                        }
                    }
                    for (int j = 0; j < buildingDataArray.Length; j++)
                    {
                        BuildingData buildingData = buildingDataArray[j];
                        if (buildingData.id == mineFieldCfgData.id)
                        {
                            buildingAutoLevel = buildingData.mineFieldCardAutoLevel;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        public void UpgradeBtClick()
        {
            // Only queues the request. The result arrives in the same buffer and is handled in
            // LateUpdate.
            var list = TorrevanWorld.entityManager.GetBuffer<CardUpgradeData>(TorrevanWorld.singletonEntity);
            var cardUpgradeData = new CardUpgradeData()
            {
                bagItemData = bagItemData,
                manualUpgradeCardState = CardUpgradeData.ManualUpgradeCardState.TryUpgrade
            };
            list.Add(cardUpgradeData);
        }

        private void LateUpdate()
        {
            // Runs every frame while the panel is active and looks only at the last buffer entry.
            // Success refreshes the panel and shows the success overlay, and each failure state
            // raises a tip. The entry is then removed whatever its state, so one entry is consumed
            // per frame.
            var list = TorrevanWorld.entityManager.GetBuffer<CardUpgradeData>(TorrevanWorld.singletonEntity);
            if (list.Length>0)
            {
                var lastIndex = list.Length - 1;
                if (list[lastIndex].manualUpgradeCardState==CardUpgradeData.ManualUpgradeCardState.Success)
                {
                    // Runs first so that bagItemData already holds the upgraded level shown in the
                    // overlay.
                    Refresh();
                    upgradeSuccessLevelText.text = string.Format(TorrevanWorld.cfgData.GetTip(TipType.LevelText), bagItemData.level);
                    upgradeSuccessProfitText.text = GetCardBuffEffectString(bagItemData.level);
                    upgradeSuccess.gameObject.SetActive(true);
                }
                else if (list[lastIndex].manualUpgradeCardState==CardUpgradeData.ManualUpgradeCardState.FailNoEnoughTechPoints)
                {
                    Singleton<UIMgr>.Instance.ShowTip(TipType.UpgradeCardNotEnoughTechPoints);
                }
                else if (list[lastIndex].manualUpgradeCardState==CardUpgradeData.ManualUpgradeCardState.FailNoEnoughCards)
                {
                    Singleton<UIMgr>.Instance.ShowTip(TipType.UpgradeCardNotEnoughCards);
                }
                list.RemoveAt(lastIndex);
            }
        }

        public void AutoBtClick()
        {
            // autoBt is enabled only when buildEntity is set, so this switches that building to
            // automatic production and a Get reward state. The component is written back before
            // the panel closes.
            var data = TorrevanWorld.entityManager.GetComponentData<BuildingData>(buildEntity);
            data.produceState = BuildingData.ProduceState.Auto;
            data.rewardState = BuildingData.RewardState.Get;
            TorrevanWorld.entityManager.SetComponentData(buildEntity, data);
            CloseWithAnimation();
        }

        /// <summary>
        /// 计算该卡牌是否有放置门放置 放置的话是自动还是手动
        /// </summary>
        /// <returns></returns>
        public bool CalculateAuto()
        {
            // Returns the produce state of the first building whose configured card matches this
            // card's id and rarity. Returns false if no building matches.
            entityBuildingDataArray = buildingDataQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < entityBuildingDataArray.Length; i++)
            {
                var buildingData = TorrevanWorld.entityManager.GetComponentData<BuildingData>(entityBuildingDataArray[i]);
                var entityTypeData =
                    TorrevanWorld.entityManager.GetComponentData<EntityTypeData>(entityBuildingDataArray[i]);
                var buildingCfgData = TorrevanWorld.cfgData.GetBuildingCfgData(entityTypeData.entityType, buildingData.id);
                if (buildingCfgData.cardId==bagItemData.id&&buildingCfgData.cardRarity==bagItemData.rarity)
                {
                    return buildingData.produceState == BuildingData.ProduceState.Auto;
                }
            }

            return false;
        }

        public void UpgradeSuccessClose()
        {
            upgradeSuccess.SetActive(false);
        }

        public void CloseBtClick()
        {
            Close(true);
        }

        private string GetCardBuffEffectString(int level)
        {
            // Placement cards show the building multiplier for their rarity and level. Buff cards
            // are formatted by buff type: as a multiplier, as a percentage (the value times 100,
            // so 0.25 shows as +25%), or as minutes taken off the spawn time. Any other buff type
            // throws.
            if (cardCfgData.buffId < 0)
            {
                return $"×{TorrevanWorld.cfgData.GetCardBuildingBuffCfgData(cardCfgData.rarity, level)}";
            }
            
            BuffCfgData buffCfgData = TorrevanWorld.cfgData.GetBuffCfgData(cardCfgData.buffId);
            switch (buffCfgData.buffType)
            {
                case BuffType.BuyWorkerDiscount:
                    return $"×{buffCfgData.GetParamBigNumberValue(level)}";
                case BuffType.MineGold:
                case BuffType.BuildingProduceGoldSpeed:
                    return $"+{buffCfgData.GetParamBigNumberValue(level) * 100}%";
                case BuffType.BaseFieldSpawnWorkerTime:
                    return $"-{buffCfgData.GetParamFloatValue(level)}"+TorrevanWorld.cfgData.GetTip(TipType.Minute);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
