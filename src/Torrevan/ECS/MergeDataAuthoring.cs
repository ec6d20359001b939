/*
 * Converts a merge state and a target GameObject into a MergeData component, replacing the
 * GameObject with its converted entity through GetPrimaryEntity.
 */
namespace Torrevan.ECS
{
    using System.Collections.Generic;
    using Unity.Entities;
    using Unity.Entities.Hybrid.Internal;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class MergeDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        public MergeData.State state;
        public GameObject mergeTarget;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new MergeData()
            {
                state = this.state,
                mergeTarget = conversionSystem.GetPrimaryEntity(mergeTarget),
            };
            dstManager.AddComponentData<MergeData>(entity, data);
        }

        /// <summary>
        /// Declaring mergeTarget here asks the conversion system to convert it as well, so the
        /// entity lookup in Convert has something to find.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, mergeTarget);
        }
    }
}
