/*
 * Advances each checkpoint entity through a per-frame state machine. NotReady becomes Ready once
 * health drops to zero or below, StartOpen starts a timed opening, Opening becomes Opened when the
 * timer expires, and Opened marks the stage as passed and grants the checkpoint's buffs. Each case
 * assigns only the next state and breaks, so an entity moves at most one state per frame. The
 * cached PassStageSystem starts the pass-stage animation when opening begins.
 */
using Torrevan.Data.Enum;
using Unity.Entities;
using UnityEngine;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(MiningSystem))]
    public class CheckPointStateSystem : TorrevanSystem
    {
        /// <summary>
        /// Resolved in OnStartRunning, so it is set before the first OnUpdate that can reach the
        /// StartOpen case.
        /// </summary>
        PassStageSystem passStageSystem;

        protected override void OnStartRunning()
        {
            base.OnStartRunning();

            passStageSystem = World.GetExistingSystem<PassStageSystem>();
        }

        protected override void OnUpdate()
        {
            // The lambda calls instance members and managed systems, so it runs on the main thread
            // without Burst.
            Entities.
                ForEach((Entity entity, ref CheckPointData checkPointData, ref PassStageData passStageData, ref TimerData timerData, in HealthData healthData,
                         in CellPosData cellPosData, in DeathRewardData deathRewardData) =>
                {
                    UpdateCheckPointState(entity, ref checkPointData, ref passStageData, ref timerData, in healthData, in cellPosData, in deathRewardData);
                }).WithoutBurst().Run();
        }

        void UpdateCheckPointState(Entity entity, ref CheckPointData checkPointData, ref PassStageData passStageData, ref TimerData timerData, in HealthData healthData, in CellPosData cellPosData, in DeathRewardData deathRewardData)
        {
            switch (checkPointData.state)
            {
                // Ready has no case here, so an entity stays Ready until its state is changed
                // outside this switch.
                case CheckPointData.State.NotReady:
                    if (healthData.currentHealth <= 0)
                        checkPointData.state = CheckPointData.State.Ready;
                    break;
                case CheckPointData.State.StartOpen:
                    checkPointData.state = CheckPointData.State.Opening;
                    // The timer is enabled with openDuration and polled for TimeUp in the Opening
                    // case below.
                    timerData.Enable(checkPointData.openDuration);
                    AppendOpenChestData(deathRewardData.chestId);
                    passStageSystem.StartShowPassStageAnim(true);
                    break;
                case CheckPointData.State.Opening:
                    if (timerData.state == TimerState.TimeUp)
                    {
                        checkPointData.state = CheckPointData.State.Opened;
                        timerData.Disable();
                        // Sets the checkpoint's cells to Entity.Null, so they match the Null
                        // filter DragWorkerSystem accepts for drop cells, and hands the entity to
                        // the path-finding recycle.
                        SetCellDatasEntity(Entity.Null, cellPosData);
                        torrevanWorld.entityController.RecyclePathFindingEntity(entity);
                    }
                    break;
                case CheckPointData.State.Opened:
                    // Written every frame while Opened; only the buff grant below is guarded.
                    passStageData.state = PassStageData.State.Passed;
                    // buffAddedFlag makes the buffs for this checkpoint's index apply once, even
                    // though this case runs every frame.
                    if (!checkPointData.buffAddedFlag)
                    {
                        checkPointData.buffAddedFlag = true;
                        AddBuffs(GetCurStageInfoCfgData().GetCheckPointBuffs(checkPointData.index));
                    }
                    break;
            }
        }
    }
}
