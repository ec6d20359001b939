/*
 * Opens every chest in the Chest pocket: each update appends one open-chest entry per unit of each
 * item's count, then empties the pocket so no chest is opened twice.
 */
using Torrevan.Data.Enum;

namespace Torrevan.ECS
{
    public partial class AutoUseBagItemSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            var pocketData = GetPocketData(ItemType.Chest);
            var bagItemBuffer = GetBuffer<BagItemData>(pocketData.bagItemBufferEntity);
            if (bagItemBuffer.Length > 0)
            {
                foreach (var itemData in bagItemBuffer)
                {
                    for (int i = 0; i < itemData.count; i++)
                    {
                        AppendOpenChestData(itemData.id);
                    }
                }

                bagItemBuffer.Clear();
            }
        }
    }
}
