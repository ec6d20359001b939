/*
 * Moves each exit entity through its launch states, one step per update. NotReady becomes Ready
 * once the entity's health reaches zero. StartLaunch starts the launch timer, opens the exit's
 * reward chest, sets the stage to Passing and starts the pass-stage animation. Launching ends as
 * Gone when the timer is up: the exit's PassStageData becomes Passed and PassStageSystem is told
 * that the animation has finished.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(MiningSystem))]
    public class ExitStateSystem : TorrevanSystem
    {
        private PassStageSystem passStageSystem;

        protected override void OnStartRunning()
        {
            base.OnStartRunning();

            // Cached once here, because the StartLaunch and Launching branches both call into it.
            passStageSystem = World.GetExistingSystem<PassStageSystem>();
        }

        protected override void OnUpdate()
        {
            // The loop runs on the main thread without Burst because the update reads and writes
            // singletons and calls a managed system.
            Entities.ForEach((Entity entity, ref ExitData exitData, ref PassStageData passStageData, ref TimerData timerData, in HealthData healthData, in DeathRewardData deathRewardData) =>
            {
                UpdateExitState(entity, ref exitData, ref passStageData, ref timerData, in healthData, in deathRewardData);
            }).WithoutBurst().Run();
        }

        void UpdateExitState(
            Entity entity, 
            ref ExitData exitData, 
            ref PassStageData passStageData, 
            ref TimerData timerData, 
            in HealthData healthData,
            in DeathRewardData deathRewardData
            )
        {
            // The branches form an else-if chain, so an exit that enters Launching has its timer
            // checked only from the next update on.
            if (exitData.state == ExitData.State.NotReady)
            {
                if (healthData.currentHealth <= 0)
                {
                    exitData.state = ExitData.State.Ready;
                }
            }
            else if (exitData.state == ExitData.State.StartLaunch)
            {
                exitData.state = ExitData.State.Launching;
                // 启动发射
                timerData.Enable(exitData.launchDuration);
                
                AppendOpenChestData(deathRewardData.chestId);

                // GetSingleton returns a copy, so without SetSingleton the Passing state would be
                // lost.
                StageData stageData = GetSingleton<StageData>();
                stageData.State = StageData.StageState.Passing;
                SetSingleton(stageData);

                passStageSystem.StartShowPassStageAnim();
            }
            else if (exitData.state == ExitData.State.Launching)
            {
                if (timerData.state == TimerState.TimeUp)
                {
                    exitData.state = ExitData.State.Gone;
                    passStageData.state = PassStageData.State.Passed;
                    // 发射完成
                    timerData.Disable();
                    passStageSystem.OnCurrentPassStageAnimFinish();
                }
            }
        }
    }
}
