/*
 * Component that tags an entity with its EntityType value.
 */
using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct EntityTypeData : IComponentData
    {
        public EntityType entityType;
    }
}
