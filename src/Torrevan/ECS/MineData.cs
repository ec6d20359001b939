/*
 * Mine component that holds its MineType and a life state running from Idle (zero) through Dying
 * to Dead.
 */
using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct MineData : IComponentData
    {
        public enum State
        {
            Idle = 0,
            Dying,
            Dead
        }
        
        public MineType mineType;
        public State state;
    }
}
