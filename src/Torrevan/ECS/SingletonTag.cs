using Unity.Entities;

namespace Torrevan.ECS
{
    /// <summary>
    /// Marks the world's one singleton entity.
    /// </summary>
    public struct SingletonTag : IComponentData
    {
    }
}
