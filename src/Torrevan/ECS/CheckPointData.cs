/*
 * Checkpoint component: a state ranging from NotReady (zero) to Opened, an opening duration, an
 * index and a flag about whether a buff was added.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct CheckPointData : IComponentData
    {
        public enum State
        {
            NotReady = 0,
            Ready,
            StartOpen,
            Opening,
            Opened,
        }
        public State state;
        public float openDuration;
        public int index;
        public bool buffAddedFlag;
    }
}
