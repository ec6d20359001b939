/*
 * Advances the elapsed time of enabled timers each frame: single TimerData components and every
 * enabled entry in MultiTimerData buffers. Both passes are scheduled as Burst jobs that add the
 * frame's delta time, and disabled timers keep their value.
 */
using Unity.Burst;
using Unity.Entities;

namespace Torrevan.ECS
{
    public partial class TimerSystem : SystemBase
    {
        private EntityQuery timerDataQuery;
        private EntityQuery multiTimerDataQuery;

        protected override void OnUpdate()
        {
            // Read once on the main thread and captured by value into both jobs, so every timer
            // advances by the same amount this frame.
            float deltaTime = Time.DeltaTime;

            Entities
                .WithName("TimerTick")
                .WithStoreEntityQueryInField(ref timerDataQuery)
                .WithBurst(FloatMode.Fast, FloatPrecision.Medium, true)
                .ForEach((ref TimerData timerData) =>
                {
                    if (timerData.enabled)
                    {
                        timerData.elapsed += deltaTime;
                    }

                }).Schedule();

            Entities
                .WithName("MultiTimerTick")
                .WithStoreEntityQueryInField(ref multiTimerDataQuery)
                .WithBurst(FloatMode.Fast, FloatPrecision.Medium, true)
                .ForEach((ref DynamicBuffer<MultiTimerData> buffer) =>
                {
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        // Buffer elements are struct copies, so the change is only kept through
                        // the write-back below.
                        var value = buffer[i];
                        if (value.enabled)
                        {
                            value.elapsed += deltaTime;
                            // Without this assignment the increment would apply to the local copy
                            // and be lost.
                            buffer[i] = value;
                        }
                    }
                }).Schedule();
        }
    }
}
