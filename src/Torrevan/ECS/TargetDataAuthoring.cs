/*
 * During conversion, builds a TargetData component whose manual and mine targets are the entities
 * converted from two GameObject references. DeclareReferencedPrefabs lists both GameObjects so the
 * conversion system converts them too.
 */
namespace Torrevan.ECS
{
    using System.Collections.Generic;
    using Unity.Entities;
    using Unity.Entities.Hybrid.Internal;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class TargetDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        public GameObject manualTarget;
        public GameObject mineTarget;

        /// <summary>
        /// GetPrimaryEntity looks up the entity produced for each referenced GameObject, so both
        /// fields must also be declared in DeclareReferencedPrefabs.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new TargetData()
            {
                manualTarget = conversionSystem.GetPrimaryEntity(manualTarget),
                mineTarget = conversionSystem.GetPrimaryEntity(mineTarget),
            };
            dstManager.AddComponentData<TargetData>(entity, data);
        }

        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, manualTarget);
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, mineTarget);
        }
    }
}
