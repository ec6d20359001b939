using Unity.Entities;

namespace Torrevan.ECS
{
    /// <summary>
    /// Marks an entity that can be dragged.
    /// </summary>
    public struct DragTag : IComponentData
    {
    }
}
