/*
 * A timer kept as a buffer element so one entity can run several; it reports TimeUp once elapsed
 * reaches duration, and Reclock carries the overshoot into the next round.
 */
using Unity.Entities;
using UnityEngine.Scripting;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public struct MultiTimerData : IBufferElementData
    {
        public bool enabled;
        public float duration;
        public float elapsed;

        /// <summary>
        /// duration should be positive, since Progress, TimeUpCount and Reclock all divide by it.
        /// </summary>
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

        public int TimeUpCount => (int) math.floor(elapsed / duration);

        public void Disable()
        {
            enabled = false;
        }

        /// <summary>
        /// Negative arguments keep the current values, so Enable() only switches the timer on.
        /// </summary>
        public void Enable(float duration = -1, float elapsed = -1)
        {
            enabled = true;
            if (duration >= 0)
                this.duration = duration;
            if (elapsed >= 0)
                this.elapsed = elapsed;
        }

        public void Reclock(int reduceTimeUpCount = 0)
        {
            enabled = true;
            // With duration 2 and elapsed 5, Reclock() leaves 1, Reclock(1) leaves 3 and
            // Reclock(3) clamps to 0.
            if (reduceTimeUpCount <= 0)
                elapsed %= duration;
            else
                elapsed = math.max(0, elapsed - duration * reduceTimeUpCount);
        }
    }
}
