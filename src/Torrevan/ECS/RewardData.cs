using Torrevan.Data.Enum;
using Unity.Entities;
using Fenleno.Data;

namespace Torrevan.ECS
{
    public struct RewardData : IComponentData
    {
        /// <summary>
        /// Idle is zero, so a new reward is unopened.
        /// </summary>
        public enum State
        {
            Idle = 0,
            Open,
        }
        
        /// <summary>
        /// Fields mirror SpawnRewardData, so a spawn entry maps across to this.
        /// </summary>
        public State state;
        
        /// <summary>
        /// Reward 实体本身的 ID，默认为 0，即默认宝箱
        /// table key
        /// </summary>
        public int displayerId;

        /// <summary>
        /// 奖励物品类型，参考 Torrevan.Data.Enum.ItemType
        /// </summary>
        public ItemType itemType;
        
        /// <summary>
        /// 背包物品 CSV 配置的 ID
        /// </summary>
        public int itemId;
        
        /// <summary>
        /// 物品初始数量
        /// </summary>
        public BigNumber count;
        
        /// <summary>
        /// 宝箱表现物的entity ID
        /// </summary>
        public int entityID;
    }
}
