/*
 * Buffer element that holds a number of seconds to skip.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct SkipTimeData : IBufferElementData
    {
        public float skipSeconds;
    }
}
