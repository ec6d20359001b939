/*
 * Converts a supply's inspector values into a SupplyData component, copying each as entered: its
 * initial state, born and open durations, displayer id, and the entity type, id, level and count
 * of its content.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Torrevan.Data.Enum;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class SupplyDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public SupplyData.State state;
        public float bornDuration;
        public float openDuration;

        public int displayerId;

        /// <summary>
        /// The content is described by type, id and level values rather than by a GameObject
        /// reference, so no referenced prefab is declared for it.
        /// </summary>
        public EntityType contentEntityType;
        public int contentEntityId;
        public int contentEntityLevel;
        public BigNumber contentCount;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new SupplyData()
            {
                state = this.state,
                bornDuration = this.bornDuration,
                openDuration = this.openDuration,

                displayerId = this.displayerId,

                contentEntityType = this.contentEntityType,
                contentEntityId = this.contentEntityId,
                contentEntityLevel = this.contentEntityLevel,
                contentCount = this.contentCount,
            };
            dstManager.AddComponentData<SupplyData>(entity, data);
        }
    }
}
