/*
 * Runs player-requested building upgrades and computes each building's gold output. On each
 * update, a building in the TryUpgrade state buys as many levels as the bag's gold covers, using
 * GetUpgradeGoldCost, and pays for them from the singleton BagData. If the tier's class level
 * rises, it also grants the old tier's tech reward. It then recomputes the building's gold per
 * round with CalculateBuildingGoldCount, which multiplies level, tier multiple and the owned
 * card's level buff. The BagItemData overload reapplies that figure to a building after its card
 * changes, and a failed attempt stays in FailNoEnoughGold for one update before returning to Idle.
 */
using Fenleno.Data;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.ECS
{
    [UpdateInGroup(typeof(LateSimulationSystemGroup))]
    public class BuildingManuallyUpgradeSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            // The body reads managed config through torrevanWorld and calls other system methods,
            // so it runs without Burst; Run executes it immediately on the main thread.
            Entities.ForEach((Entity entity, ref BuildingData buildingData, ref LevelData levelData, in EntityTypeData entityTypeData) =>
            {
                UpdateManualUpgrade(entity, ref buildingData, ref levelData, in entityTypeData);
            }).WithoutBurst().Run();
        }

        /// <summary>
        /// Works out how many levels the current gold can buy in one go, capped below the advance
        /// tier's highest level. levelCost ends as the sum of the prices of all levels bought.
        /// </summary>
        public void GetUpgradeGoldCost(BigNumber bagGold, LevelData levelData, EntityTypeData entityTypeData, BuildingData buildingData, out BigNumber levelCost, out int levelUpgrade, out BuildingCfgData buildingCfgData)
        {
            // 基础升级消耗
            buildingCfgData = torrevanWorld.cfgData.GetBuildingCfgData(entityTypeData.entityType, buildingData.id);
            // 正在升级的建筑所对应的平台等级数据
            var buildingAdvanceCfgData = torrevanWorld.cfgData.GetBuildingAdvanceData(buildingCfgData.advanceID, levelData.level);
            // This is the price of the first level above the current one: base times coefficient
            // raised to the current level, e.g. base 100, coefficient 1.1 and level 2 give 121.
            levelCost = buildingCfgData.upgradeCostBase * (BigNumber)Mathf.Pow(buildingCfgData.upgradeCoefficient, levelData.level);
            // 能升级的等级
            levelUpgrade = 1;
            // The loop runs i from 1 to highestLevel - level - 1, so the building can reach
            // highestLevel but not pass it: e.g. level 5 with highestLevel 8 tries levels up to 8
            // and levelUpgrade reaches at most 3. When highestLevel - level is 1 or less the loop
            // does not run and levelUpgrade stays 1.
            for (int i = 1; i < buildingAdvanceCfgData.highestLevel - levelData.level; i++)
            {
                var nextCost = buildingCfgData.upgradeCostBase * (BigNumber)Mathf.Pow(buildingCfgData.upgradeCoefficient, levelData.level + i);
                // This stops at the first level whose price, added to those before it, cannot be
                // afforded. levelUpgrade is always at least 1, even when the first level is not
                // affordable, and the caller must check bagGold against levelCost.
                if (bagGold < levelCost + nextCost) break;
                levelUpgrade++;
                levelCost += nextCost;
            }
        }

        // 计算建筑收益：简洁版
        public BigNumber CalculateBuildingGoldCount(EntityType entityType, int id, int level, Entity entity = default)
        {
            var singleton = GetSingletonEntity<SingletonTag>();
            var bagData = GetComponent<BagData>(singleton);
            var buildingCfgData = torrevanWorld.cfgData.GetBuildingCfgData(entityType, id);
            // This is the card multiplier; with produceGoldBase 10, level 3, tier multiple 2 and
            // no card, the output below is 10 × 3 × 2 × 1 = 60.
            var buff = (BigNumber)1;
            var cardCfgData = torrevanWorld.cfgData.GetCardCfgData(buildingCfgData.cardId, buildingCfgData.cardRarity);
            BagItemData bagItemData = new BagItemData()
            {
                itemType = cardCfgData.itemType,
                id = cardCfgData.id,
                rarity = cardCfgData.rarity
            };
            bagItemData = bagData.GetBagItemData(this, bagItemData);
            // A card counts as owned when the bag holds copies of it or it has been levelled;
            // otherwise buff stays 1.
            if (bagItemData.count != 0 || bagItemData.level > 0)
            {
                // 奖励数量乘算
                buff = torrevanWorld.cfgData.GetCardBuildingBuffCfgData(buildingCfgData.cardRarity, bagItemData.level);
            }

            // 2.1 * 1.1 -> 建筑基础收益的乘算系数
            var advanceMulti = torrevanWorld.cfgData.GetBuildingAdvanceDataGoldMultiple(buildingCfgData.advanceID, level);
            // 3 -> 建造信息
            var goldCount = buildingCfgData.produceGoldBase * level * advanceMulti * buff;

            // 如果是运行时刻更新建筑收益，从机制上来说，意味着必须设置entity数据到运行的该entity上
            if (entity != Entity.Null)
            {
                // This is reached only when an entity is passed; the upgrade path passes none and
                // stores the returned value in its own ref BuildingData.
                var newBuildingData = GetComponent<BuildingData>(entity);
                newBuildingData.goldCount = goldCount;
                SetComponent(entity, newBuildingData);
                UpdateDisplayer(entity);
            }

            return goldCount;
        }
        
        public void CalculateBuildingGoldCount(BagItemData bagItemData)
        {
            // Scans every building entity for the one bound to this card by card id and rarity;
            // only the first match is recomputed.
            var nativeArray = GetEntityQuery(typeof(BuildingData)).ToEntityArray(Allocator.Temp);
            for (int i = 0; i < nativeArray.Length; i++)
            {
                Entity entity = nativeArray[i];
                var buildingData = GetComponent<BuildingData>(entity);
                var entityTypeData = GetComponent<EntityTypeData>(entity);
                var buildingCfgData = torrevanWorld.cfgData.GetBuildingCfgData(entityTypeData.entityType, buildingData.id);
                if (buildingCfgData.cardId == bagItemData.id && buildingCfgData.cardRarity == bagItemData.rarity)
                {
                    var levelData = GetComponent<LevelData>(entity);
                    CalculateBuildingGoldCount(buildingCfgData.entityType, buildingCfgData.id, levelData.level, entity);
                    break; // 主动退出计算量，其余的卡牌和建筑无关，不需要计算
                }
            }
        }

        private void UpdateManualUpgrade(Entity entity, ref BuildingData buildingData, ref LevelData levelData, in EntityTypeData entityTypeData)
        {
            switch (buildingData.manualUpgradeBuildingState)
            {
                case BuildingData.ManualUpgradeBuildingState.TryUpgrade:
                    // This is a copy of the singleton; changes to gold and tech points take effect
                    // only when SetSingleton writes it back below.
                    var bagData = GetSingleton<BagData>();
                    GetUpgradeGoldCost(bagData.gold, levelData, entityTypeData, buildingData, out BigNumber levelCost, out int levelUpgrade, out BuildingCfgData buildingCfgData);
                    // Read before the level changes, so the tier before and after the upgrade can
                    // be compared.
                    var oldAdvanceCfgData = torrevanWorld.cfgData.GetBuildingAdvanceData(buildingCfgData.advanceID, levelData.level);
                    // The check is against the summed cost, which is the one that guards a
                    // single-level upgrade when even that is unaffordable.
                    if (bagData.gold < levelCost)
                    {
                        buildingData.manualUpgradeBuildingState = BuildingData.ManualUpgradeBuildingState.FailNoEnoughGold;
                        break;
                    }

                    levelData.level += levelUpgrade;
                    var newAdvanceCfgData = torrevanWorld.cfgData.GetBuildingAdvanceData(buildingCfgData.advanceID, levelData.level);
                    // Moving into a higher class grants the old tier's rewardTech and queues a
                    // tech animation and the old tier's gold multiple on the singleton's buffers;
                    // goldCountPercentage scales with the reward, e.g. 30 tech gives 2.
                    if (oldAdvanceCfgData.classLevel < newAdvanceCfgData.classLevel)
                    {
                        bagData.techPoint += (BigNumber)oldAdvanceCfgData.rewardTech;
                        bagData.isCurrencyDirty = true;
                        var singleton = GetSingletonEntity<SingletonTag>();
                        var goldAnimBuffer = GetBuffer<GoldAnimData>(singleton);
                        goldAnimBuffer.Add(new GoldAnimData()
                        {
                            goldCountPercentage = oldAdvanceCfgData.rewardTech / 15f,
                            entity = entity,
                            itemID = ItemID.CURRENCY_TECH,
                            count = (BigNumber)oldAdvanceCfgData.rewardTech,
                            isShowNum = true
                        });
                        var goldMultipleBuffer = GetBuffer<BuildingAdvanceGoldMultipleData>(singleton);
                        goldMultipleBuffer.Add(new BuildingAdvanceGoldMultipleData()
                        {
                            entity = entity,
                            goldMultiple = oldAdvanceCfgData.goldMultiple
                        });
                    }

                    // Gold is deducted after the level change, in the same write-back that stores
                    // any tech reward.
                    bagData.gold -= levelCost;
                    bagData.isCurrencyDirty = true;
                    SetSingleton(bagData);
                    // Recomputed at the new level, so the next production round pays the upgraded
                    // amount.
                    buildingData.goldCount = CalculateBuildingGoldCount(entityTypeData.entityType, buildingData.id, levelData.level);
                    UpdateDisplayer(entity);
                    buildingData.manualUpgradeBuildingState = BuildingData.ManualUpgradeBuildingState.Idle;
                    break;
                // The fail state is kept for exactly one update, then reset to Idle.
                case BuildingData.ManualUpgradeBuildingState.FailNoEnoughGold:
                    buildingData.manualUpgradeBuildingState = BuildingData.ManualUpgradeBuildingState.Idle;
                    break;
            }
        }
    }
}
