/*
 * Mine-well component: a state of Idle (zero), ReadyToOpen or Open, plus a well id and a card auto
 * level.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct MineWellsData : IComponentData
    {
        public enum State
        {
            Idle = 0,
            ReadyToOpen,
            Open,
        }
        
        public State state;
        public int mineWellsId;
        public int mineFieldCardAutoLevel;
    }
}
