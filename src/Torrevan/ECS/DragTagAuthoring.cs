/*
 * Adds a default DragTag component to the converted entity; this authoring component carries no
 * inspector data.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class DragTagAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, new DragTag());
        }
    }
}
