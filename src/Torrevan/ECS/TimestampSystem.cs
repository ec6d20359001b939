/*
 * Exposes timestamps derived from TimeTool.GetTimestamp: the millisecond value is that raw value
 * divided by 10000, and the seconds value is that divided by 1000, each with integer truncation.
 */
using System;
using Unity.Entities;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public partial class TimestampSystem : TorrevanSystem
    {

        protected override void OnUpdate() { }

        public long GetTimestamp()
        {
            return TimeTool.GetTimestamp();
        }

        public long GetTimestampMS()
        {
            return GetTimestamp() / 10000;
        }

        public long GetTimestampS()
        {
            return GetTimestampMS() / 1000;
        }

        /// <summary>
        /// The callback runs at once when it is not null.
        /// </summary>
        public void SyncTimestamp(Action callback)
        {
            callback?.Invoke();
        }
    }
}
