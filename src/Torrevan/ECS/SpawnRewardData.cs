using Torrevan.Data.Enum;
using Unity.Entities;
using Fenleno.Data;

namespace Torrevan.ECS
{
    /// <summary>
    /// Spawn request for one reward at a grid cell.
    /// </summary>
    public struct SpawnRewardData : IBufferElementData
    {
        /// <summary>
        /// 地块行列坐标
        /// </summary>
        public int row;
        /// <summary>
        /// col pairs with row to give the cell.
        /// </summary>
        public int col;
        
        /// <summary>
        /// 物品类型，参考 Torrevan.Data.Enum.ItemType
        /// </summary>
        public ItemType itemType;
        
        /// <summary>
        /// Reward 实体本身的 ID，默认为 0，即默认宝箱
        /// table key
        /// </summary>
        public int rewardId;
        
        /// <summary>
        /// 背包物品 CSV 配置的 ID
        /// </summary>
        public int itemId;
        
        /// <summary>
        /// 物品初始数量
        /// </summary>
        public BigNumber count;
    }
}
