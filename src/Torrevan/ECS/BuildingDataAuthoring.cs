/*
 * Converts a building's inspector state into a BuildingData component on the converted entity,
 * copying each value unchanged: its upgrade, produce and reward states, id, gold count, storage
 * timer progress and auto level.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class BuildingDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public BuildingData.ManualUpgradeBuildingState manualUpgradeBuildingState;
        public BuildingData.ProduceState produceState;
        public BuildingData.RewardState rewardState;
        public int id;
        public BigNumber goldCount;

        public float storageTimerDataProgress;
        public int mineFieldCardAutoLevel;
        public bool getRewardAnimFlag;

        /// <summary>
        /// BuildingData members not set in this initializer keep their default values on the new
        /// entity.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new BuildingData()
            {
                manualUpgradeBuildingState = this.manualUpgradeBuildingState,
                produceState = this.produceState,
                rewardState = this.rewardState,
                id = this.id,
                goldCount = this.goldCount,
                storageTimerDataProgress = this.storageTimerDataProgress,
                mineFieldCardAutoLevel = this.mineFieldCardAutoLevel,
                getRewardAnimFlag = this.getRewardAnimFlag,
            };
            dstManager.AddComponentData(entity, data);
        }
    }
}
