/*
 * Component that holds a single integer level.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    public struct LevelData : IComponentData
    {
        public int level;
    }
}
