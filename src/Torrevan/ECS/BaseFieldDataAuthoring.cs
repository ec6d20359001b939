/*
 * During GameObject-to-entity conversion, copies every inspector field one-to-one into a new
 * BaseFieldData component on the converted entity. No value is checked or derived here, so the
 * inspector values become the entity's initial spawn-worker and supply state.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class BaseFieldDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public bool playBornAnimFlag;

        public bool isSpawnWorkerDataDirty;
        public BaseFieldData.ManualSpawnWorkerState manualSpawnWorkerState;
        public float spawnWorkerSupplyInterval;
        public int spawnWorkerSupplyEntityId;
        public int spawnedWorkerCount;
        public int spawnWorkerLevelUpIntervalCount;
        public bool isSpawnedSupplyThisFrame;

        /// <summary>
        /// Current and maximum held supply counts are copied as given; nothing here keeps the
        /// current count at or below the maximum.
        /// </summary>
        public int curHoldSpawnWorkerSupplyCount;
        public int maxHoldSpawnWorkerSupplyCount;

        /// <summary>
        /// Any member added to BaseFieldData needs a matching field and assignment here, or the
        /// converted entity starts with that member at its default value.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new BaseFieldData()
            {
                playBornAnimFlag = this.playBornAnimFlag,

                isSpawnWorkerDataDirty = this.isSpawnWorkerDataDirty,
                manualSpawnWorkerState = this.manualSpawnWorkerState,
                spawnWorkerSupplyInterval = this.spawnWorkerSupplyInterval,
                spawnWorkerSupplyEntityId = this.spawnWorkerSupplyEntityId,
                spawnedWorkerCount = this.spawnedWorkerCount,
                spawnWorkerLevelUpIntervalCount = this.spawnWorkerLevelUpIntervalCount,
                isSpawnedSupplyThisFrame = this.isSpawnedSupplyThisFrame,

                curHoldSpawnWorkerSupplyCount = this.curHoldSpawnWorkerSupplyCount,
                maxHoldSpawnWorkerSupplyCount = this.maxHoldSpawnWorkerSupplyCount,
            };
            dstManager.AddComponentData<BaseFieldData>(entity, data);
        }
    }
}
