/*
 * ECS component that holds an entity's attack value as a BigNumber.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct AttackData : IComponentData
    {
        public Fenleno.Data.BigNumber attack;
    }
}
