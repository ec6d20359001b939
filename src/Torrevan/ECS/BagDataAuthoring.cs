/*
 * During conversion, builds a BagData component from the currency values set in the inspector and
 * two referenced GameObjects, which it maps to their converted entities. DeclareReferencedPrefabs
 * lists both GameObjects so the conversion system converts them too.
 */
namespace Torrevan.ECS
{
    using System.Collections.Generic;
    using Unity.Entities;
    using Unity.Entities.Hybrid.Internal;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class BagDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        public GameObject bagEntity;
        public GameObject pocketBufferEntity;

        public BigNumber gold;
        public BigNumber techPoint;
        public BigNumber diamond;
        public bool isCurrencyDirty;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var bagData = new BagData()
            {
                bagEntity = conversionSystem.GetPrimaryEntity(bagEntity),
                pocketBufferEntity = conversionSystem.GetPrimaryEntity(pocketBufferEntity),

                gold = this.gold,
                techPoint = this.techPoint,
                diamond = this.diamond,
                isCurrencyDirty = this.isCurrencyDirty,
            };
            dstManager.AddComponentData<BagData>(entity, bagData);
        }

        /// <summary>
        /// Keep this list in step with the GameObject fields used in Convert; a reference used
        /// there but not declared here may not be converted.
        /// </summary>
        public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
        {
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, bagEntity);
            GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, pocketBufferEntity);
        }
    }
}
