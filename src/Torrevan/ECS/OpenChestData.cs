/*
 * Buffer element that tracks one chest opening: a state from Idle to Opened, the chest id and an
 * entity id.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct OpenChestData : IBufferElementData
    {
        public enum State
        {
            Idle = 0,
            Opening,
            Opened,
        }
        public State state;
        public int chestId;
        public int entityID; // 宝箱表现物的entity ID
    }
}
