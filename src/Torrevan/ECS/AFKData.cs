using Unity.Entities;

namespace Torrevan.ECS
{
    public struct AFKData : IComponentData
    {
        /// <summary>
        /// States run from no reward through waiting to normal or doubled collection.
        /// </summary>
        public enum RewardState
        {
            NoReward = 0,
            WaitForGet,
            GetNormal,
            GetDouble,
            DenyGetReward
        }
        public RewardState rewardState;
        
        public bool isAFK;
        public bool isNotNewLaunched;
        /// <summary>
        /// duration is 0 to reset; a positive value is the rewarded offline time.
        /// </summary>
        public long duration; // 离线时间，0 表示重置，正整数为奖励时间
        /// <summary>
        /// The offline seconds as the factor the per-second reward gold is scaled by.
        /// </summary>
        public double durationFactor => duration;
        /// <summary>
        /// Timestamp (s) of the last pause in this run, used when no pause was stored.
        /// </summary>
        public long pauseGameTimestampS;
        public Fenleno.Data.BigNumber rewardGoldCount; // 计算的奖励金币
        /// <summary>
        /// isDirty is set so the UI system refreshes the AFK reward display.
        /// </summary>
        public bool isDirty; // 是否需要刷新UI UpdateUIElementAFKRewardUISystem
    }
}
