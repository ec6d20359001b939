/*
 * Component that holds a birth duration and a flag for playing the birth animation.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct MineFieldData : IComponentData
    {
        public float bornDuration;
        public bool playBornAnimFlag;
    }
}
