/*
 * Converts the unloadingEntity GameObject reference into an entity through GetPrimaryEntity and
 * stores it in an UnloadPointData component on the converted entity.
 */
namespace Torrevan.ECS
{
    using System.Collections.Generic;
    using Unity.Entities;
    using Unity.Entities.Hybrid.Internal;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class UnloadPointDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        public GameObject unloadingEntity;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var unloadPointData = new UnloadPointData()
            {
                unloadingEntity = conversionSystem.GetPrimaryEntity(unloadingEntity),
            };
            dstManager.AddComponentData<UnloadPointData>(entity, unloadPointData);
        }

        /// <summary>
        /// Declaring unloadingEntity here asks the conversion system to convert that GameObject
        /// too, so the lookup in Convert can return its entity.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, unloadingEntity);
        }
    }
}
