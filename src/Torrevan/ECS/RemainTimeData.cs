/*
 * Component that holds a flag for having been attacked and an int4 time value.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public struct RemainTimeData : IComponentData
    {
        public bool beAttacked;
        public int4 time;
    }
}
