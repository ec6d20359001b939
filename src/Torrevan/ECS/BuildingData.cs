/*
 * ECS component that holds a building's id, its stored gold as a BigNumber, storage timer progress
 * and a card auto level, plus three nested state enums; each enum's first member is zero, so a
 * default-constructed component is Idle, Born and NoReward.
 */
using Unity.Entities;
using Fenleno.Data;

namespace Torrevan.ECS
{
    public struct BuildingData : IComponentData
    {
        public enum ProduceState
        {
            Born = 0,
            Auto,
            Manual,
        }
        
        public enum ManualUpgradeBuildingState
        {
            Idle=0,
            TryUpgrade,
            FailNoEnoughGold,
        }
        
        public enum RewardState
        {
            NoReward = 0,
            WaitForGet,
            Get
        }
        
        public ManualUpgradeBuildingState manualUpgradeBuildingState;
        public ProduceState produceState;
        public RewardState rewardState;
        public int id;
        public BigNumber goldCount;
        public float storageTimerDataProgress;
        public int mineFieldCardAutoLevel;
        public bool getRewardAnimFlag;
    }
}
