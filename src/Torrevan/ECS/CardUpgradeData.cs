/*
 * Buffer element that pairs a bag item with the state of an upgrade attempt; TryUpgrade is zero,
 * so a default element starts in that state.
 */
using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct CardUpgradeData : IBufferElementData
    {
        public enum ManualUpgradeCardState
        {
            TryUpgrade=0,
            Success,
            FailNoEnoughTechPoints,
            FailNoEnoughCards,
        }

        public ManualUpgradeCardState manualUpgradeCardState;

        public BagItemData bagItemData;
    }
}
