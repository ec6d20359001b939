/*
 * Component flag that records whether the current frame is skipping time.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct SkipTimeFlagData : IComponentData
    {
        public bool isCurrentFrameSkippingTime;
    }
}
