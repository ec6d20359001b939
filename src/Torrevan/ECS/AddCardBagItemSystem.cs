/*
 * Each update, drains the bag's NewAdded pocket: every card item gets its building gold
 * recalculated and is marked dirty in BuffSystem, then the pocket is cleared so no item is handled
 * twice. The system runs before BuffSystem, so BuffSystem sees those dirty marks after they are
 * set.
 */
using Torrevan.Data.Enum;
using Unity.Entities;


namespace Torrevan.ECS
{
    [UpdateBefore(typeof(BuffSystem))]
    public partial class AddCardBagItemSystem : TorrevanSystem
    {
        private BuildingManuallyUpgradeSystem buildingManuallyUpgradeSystem;
        private BuffSystem buffSystem;

        protected override void OnCreate()
        {
            base.OnCreate();
            buildingManuallyUpgradeSystem = World.GetExistingSystem<BuildingManuallyUpgradeSystem>();
            buffSystem = World.GetExistingSystem<BuffSystem>();
        }

        protected override void OnUpdate()
        {
            var pocketData = GetPocketData(ItemType.NewAdded);
            var bagItemBuffer = GetBuffer<BagItemData>(pocketData.bagItemBufferEntity);
            if (bagItemBuffer.Length > 0)
            {
                //需要调整runtime数据的系统都必须在本系统处理完成后再更新
                foreach (var itemData in bagItemBuffer)
                {
                    if (itemData.itemType == ItemType.Card)
                    {
                        buildingManuallyUpgradeSystem.CalculateBuildingGoldCount(itemData);
                        buffSystem.MarkDirty(itemData);
                    }
                }
                // Clear also drops any item that is not a card, so non-card items placed in this
                // pocket are discarded unprocessed.
                bagItemBuffer.Clear();
            }
        }
    }
}
