/*
 * Buffer element that holds a gold multiple, a target entity and a float delay.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct BuildingAdvanceGoldMultipleData : IBufferElementData
    {
        public int goldMultiple;
        public Entity entity;
        public float delay;
    }
}
