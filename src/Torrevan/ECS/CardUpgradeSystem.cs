/*
 * Handles a requested card upgrade queued on the singleton's CardUpgradeData buffer. Each update
 * looks only at the buffer's last entry. If that entry is TryUpgrade and the bag has enough tech
 * points and copies for the card's rarity and level, it takes the cost, raises the card level by
 * one and marks the entry Success. Otherwise it records which resource fell short, and the entry
 * stays in the buffer with its result state.
 */
using Torrevan.Data.Config;
using Fenleno.Data;
using Unity.Entities;
using UnityEngine;
using Torrevan.Data.Enum;

namespace Torrevan.ECS
{
    public class CardUpgradeSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            var singletonEntity = GetSingletonEntity<SingletonTag>();
            var advanceBuffer = GetBuffer<CardUpgradeData>(singletonEntity);
            if (advanceBuffer.Length > 0)
            {
                int index = advanceBuffer.Length - 1;
                var advanceData = advanceBuffer[index];
                var bagData = GetSingleton<BagData>();
                BagItemData bagItemData = advanceData.bagItemData;
                torrevanWorld.cfgData.GetCardUpgradeCount(bagItemData.rarity, bagItemData.level, out int requireCard, out BigNumber requireTechPoint);

                if (advanceData.manualUpgradeCardState == CardUpgradeData.ManualUpgradeCardState.TryUpgrade)
                {
                    if (bagData.techPoint >= requireTechPoint && bagItemData.count >= requireCard)
                    {
                        // The item passed to RemoveBagItemData carries requireCard as its count.
                        bagItemData.count = requireCard;
                        bagData.RemoveBagItemData(this, bagItemData);
                        bagData.techPoint -= requireTechPoint;
                        bagData.isCurrencyDirty = true;
                        SetSingleton(bagData);
                        
                        bagItemData.level += 1;
                        bagData.SetBagItemData(this, bagItemData);
                        advanceData.manualUpgradeCardState = CardUpgradeData.ManualUpgradeCardState.Success;
                    }
                    else
                    {
                        // Tech points are checked first, so when both resources are short the
                        // result is FailNoEnoughTechPoints.
                        if (bagData.techPoint < requireTechPoint) advanceData.manualUpgradeCardState = CardUpgradeData.ManualUpgradeCardState.FailNoEnoughTechPoints;
                        else if (bagItemData.count < requireCard) advanceData.manualUpgradeCardState = CardUpgradeData.ManualUpgradeCardState.FailNoEnoughCards;
                    }

                    // The buffer element is a copy, so the updated state must be stored back.
                    advanceBuffer[index] = advanceData;
                }
            }
        }
    }
}
