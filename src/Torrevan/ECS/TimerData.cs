/*
 * A single timer stored as a component: elapsed counts toward duration, and state reports
 * Disabled, CountingDown or TimeUp. The timer can be switched off, restarted with new values, or
 * reclocked to keep running.
 */
using Unity.Entities;
using UnityEngine.Scripting;
using System;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    /// <summary>
    ///     用于记录普通Timer
    ///     count暂时不要记录，因为timer到点会direct add组件，因此到创建到销毁之间是没有生命周期可以加Timer组件的情况的
    ///     持续方式有两种:1)继续计时，2)重置计时
    ///     建议配合IEnableableComponent使用
    /// </summary>
    public struct TimerData : IComponentData
    {
        public bool enabled;
        public float duration;
        public float elapsed;

        public float Progress => elapsed / duration;

        public float LeftSeconds => math.max(0, duration - elapsed);

        public TimerState state
        {
            get
            {
                if (!enabled)
                    return TimerState.Disabled;

                if (elapsed < duration)
                    return TimerState.CountingDown;

                return TimerState.TimeUp;
            }
        }

        /// <summary>
        /// Counts how many whole durations fit in elapsed: duration 1.5 and elapsed 4 give 2.
        /// </summary>
        public int TimeUpCount => (int) math.floor(elapsed / duration);

        public void Disable()
        {
            enabled = false;
        }

        /// <summary>
        /// A negative argument leaves that field as it is, so Enable(3) sets only duration and
        /// keeps elapsed.
        /// </summary>
        public void Enable(float duration = -1, float elapsed = -1)
        {
            enabled = true;
            if (duration >= 0)
                this.duration = duration;
            if (elapsed >= 0)
                this.elapsed = elapsed;
        }

        /// <summary>
        /// 继续计时，reduceTimeUpCount表示假装刚到点过去那么多次
        /// </summary>
        /// <param name="reduceTimeUpCount"></param>
        public void Reclock(int reduceTimeUpCount = 0)
        {
            enabled = true;
            // With no count, the overshoot past whole durations is kept, so elapsed 4 with
            // duration 1.5 leaves 1. A positive count subtracts that many durations, clamped at 0.
            if (reduceTimeUpCount <= 0)
                elapsed %= duration;
            else
                elapsed = math.max(0, elapsed - duration * reduceTimeUpCount);
        }
    }
}
