using Unity.Entities;

namespace Torrevan.ECS
{
    /// <summary>
    /// Marks an obstacle entity.
    /// </summary>
    public struct ObstacleData : IComponentData
    {
    }
}
