/*
 * During GameObject-to-entity conversion, copies every inspector field one-to-one into a StageData
 * component. These are the dirty flags, stage id, worker and supply counts, top and bottom rows of
 * the current stage, mine death and chest counters, pass-stage animation state and completion
 * flags. Nothing is validated or derived, so these values become the entity's starting stage
 * state.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class StageDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public bool isEnterNewStage;
        public bool isStateDirty;
        public bool isWorkerCountLimitDirty;

        public int id;
        public int workerCount;

        public int workerSupplyCount;
        public int spawningWorkerSupplyCount;
        /// <summary>
        /// Counts are copied as given; nothing here keeps workerCount or the supply counts within
        /// maxWorkerSlotCount.
        /// </summary>
        public int maxWorkerSlotCount;

        /// <summary>
        /// The top and bottom rows are copied separately; their order is not checked.
        /// </summary>
        public int currentStageRowTop;
        public int currentStageRowBottom;

        public int mineNormalDeadCount;
        public int mineNormalChestCount;

        public StageData.PassStageAnimState passStageAnimState;
        public bool isPassSubStage;

        /// <summary>
        /// 每个关卡刷新木箱的次数（第一次刷新和第二次刷新的数量可能不同，所以只能记录刷新次数，从而确保矿墙刷新木箱数量和网格力木箱数量同步）
        /// </summary>
        public int mineSpawnChestCount;

        /// <summary>
        /// 是否通关，最后一关通关
        /// </summary>
        public bool isAllStagePassed;

        /// <summary>
        /// Each new StageData member needs a field and an assignment here, otherwise the converted
        /// entity starts with that member at its default.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new StageData()
            {
                isEnterNewStage = this.isEnterNewStage,
                isStateDirty = this.isStateDirty,
                isWorkerCountLimitDirty = this.isWorkerCountLimitDirty,

                id = this.id,
                workerCount = this.workerCount,

                workerSupplyCount = this.workerSupplyCount,
                spawningWorkerSupplyCount = this.spawningWorkerSupplyCount,
                maxWorkerSlotCount = this.maxWorkerSlotCount,

                currentStageRowTop = this.currentStageRowTop,
                currentStageRowBottom = this.currentStageRowBottom,

                mineNormalDeadCount = this.mineNormalDeadCount,
                mineNormalChestCount = this.mineNormalChestCount,

                passStageAnimState = this.passStageAnimState,
                isPassSubStage = this.isPassSubStage,

                mineSpawnChestCount = this.mineSpawnChestCount,
                isAllStagePassed = this.isAllStagePassed,
            };
            dstManager.AddComponentData(entity, data);
        }
    }
}
