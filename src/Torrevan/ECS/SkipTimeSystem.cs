/*
 * Runs after the world time update each frame. It sums all queued SkipTimeData seconds, clears the
 * queue, and moves world time forward by that total. It also keeps SkipTimeFlagData in step with
 * whether a skip happened in this frame.
 */
using Unity.Collections;
using Unity.Core;
using Unity.Entities;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(UpdateWorldTimeSystem))]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class SkipTimeSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            var entity = GetSingletonEntity<SingletonTag>();
            var skipTimeFlagData = GetComponent<SkipTimeFlagData>(entity);
            var skipTimeDataBuffer = GetBuffer<SkipTimeData>(entity);
            var isCurrentFrameSkippingTime = skipTimeDataBuffer.Length > 0;
            if (isCurrentFrameSkippingTime)
            {
                float skipSeconds = 0;
                foreach (var skipTimeData in skipTimeDataBuffer)
                {
                    skipSeconds += skipTimeData.skipSeconds;
                }
                skipTimeDataBuffer.Clear();
                // 默认为直接跳转时间点
                var time = World.Time;
                // Both elapsed and delta time grow by the total; for example, skips of 10 and 5
                // with a 0.016 delta give a delta of 15.016 and advance elapsed time by 15, so
                // systems using delta this frame see the whole jump.
                World.SetTime(new TimeData(time.ElapsedTime + skipSeconds, time.DeltaTime + skipSeconds));
            }
            // The component is written only when the flag changes, so a flag raised by another
            // system stays raised until this update runs and may reset it.
            if (skipTimeFlagData.isCurrentFrameSkippingTime != isCurrentFrameSkippingTime)
            {
                skipTimeFlagData.isCurrentFrameSkippingTime = isCurrentFrameSkippingTime;
                SetComponent(entity, skipTimeFlagData);
            }
        }
    }
}
