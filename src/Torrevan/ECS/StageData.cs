/*
 * Holds the current stage's state and counters: the stage id, the worker and supply tallies that
 * bound free worker slots, the stage's row span, mining and chest counts, and the pass-animation
 * step. With maxWorkerSlotCount 10, 4 workers, 3 supplies and 2 spawning, one slot remains. The
 * remainder can go negative, which still counts as full.
 */
using Unity.Entities;
using UnityEngine.Scripting;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    /// <summary>
    /// 记录当前Stage相关的数据
    /// </summary>
    public struct StageData : IComponentData
    {
        public bool isEnterNewStage;
        /// <summary>
        /// Private so that every change passes through State and sets isStateDirty.
        /// </summary>
        StageState state;

        /// <summary>
        /// 可以用于记录已通关则不再响应某些事件的情况
        /// </summary>
        public bool isStateDirty;

        public bool isWorkerCountLimitDirty;

        public int id;

        /// <summary>
        /// 当前可生成/已生成的工人数，负载方式与补给相同，栏位里有东西，需要被打开，否则不会生成worker实体
        /// </summary>
        public int workerCount;

        /// <summary>
        ///  当前场上的补给Count，从杀怪、基地生成补给等
        /// </summary>
        public int workerSupplyCount;

        /// <summary>
        /// 从基地生成worker但尚未生成的供给数量
        /// </summary>
        public int spawningWorkerSupplyCount;

        /// <summary>
        /// 最大工人供给栏位数
        /// </summary>
        public int maxWorkerSlotCount;

        /// <summary>
        /// 当前舞台起始与顶端行
        /// </summary>
        public int currentStageRowTop;

        public int currentStageRowBottom;


        #region 矿点倒计

        /// <summary>
        /// 普通怪挖死次数
        /// </summary>
        public int mineNormalDeadCount;

        /// <summary>
        /// 普通怪挖完宝箱也完成后更新为spawnChest次数
        /// </summary>
        public int mineNormalChestCount;
        #endregion

        #region 过关

        /// <summary>
        ///     通关动画状态
        /// </summary>
        public PassStageAnimState passStageAnimState;

        /// <summary>
        ///     用于记录子关是否已经清除完成
        /// </summary>
        public bool isPassSubStage;

        /// <summary>
        /// 在一个子关中已点出宝箱数。
        /// </summary>
        public int mineSpawnChestCount;

        #endregion

        public bool isAllStagePassed;

        /// <summary>
        ///     通关 Stage 通关动画状态
        /// </summary>
        public enum PassStageAnimState
        {
            Idle,
            ShowPassStageAnim,
            ShowReward,
            ShowNewStageUI,
            ShowUnlockCards,
            ShowEnterNewStageCameraAnim,
            MoveCameraAndEntities,
            Finish
        }

        public StageState State
        {
            get => state;
            set
            {
                // Assigning the current value leaves isStateDirty untouched; only a real change
                // sets it.
                if (state == value)
                    return;
                isStateDirty = true;
                state = value;
            }
        }

        /// <summary>
        /// True for NotPassed, Passing and AllPassed; the three init states and Passed are not
        /// interactive.
        /// </summary>
        public bool IsInteractive => state == StageState.NotPassed || state == StageState.Passing ||
                                     state == StageState.AllPassed;

        /// <summary>
        /// 是否达到人上限
        /// </summary>
        public bool IsWorkerSlotFull => RemainingWorkerSlotCount <= 0;

        /// <summary>
        /// 剩余工人栏位数量
        /// </summary>
        public int RemainingWorkerSlotCount => maxWorkerSlotCount - workerCount - workerSupplyCount -
                                               spawningWorkerSupplyCount;

        /// <summary>
        /// 进入新的stage需要重置的值
        /// </summary>
        public void OnEnterNewStage()
        {
            // Only the three mining and chest counters reset; worker tallies, id and state carry
            // over into the new stage.
            mineNormalChestCount = 0;
            mineNormalDeadCount = 0;
            mineSpawnChestCount = 0;
        }


        public enum StageState
        {
            InitRes,
            InitStage,
            InitFinish,
            NotPassed,
            Passing,
            Passed,
            AllPassed
        }

        public bool IsCardUnlocked(int unlockStageId)
        {
            // Passing every stage unlocks all cards; otherwise stage id 5 unlocks cards whose
            // unlock stage is 5 or lower.
            return isAllStagePassed || id >= unlockStageId;
        }
    }
}
