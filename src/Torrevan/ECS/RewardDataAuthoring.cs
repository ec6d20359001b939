/*
 * During conversion, builds a RewardData component from the reward's state, displayer id, item
 * type, item id, BigNumber count and entity id as set in the inspector, copying each value
 * unchanged.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class RewardDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public RewardData.State state;

        public int displayerId;

        public Torrevan.Data.Enum.ItemType itemType;
        public int itemId;
        public BigNumber count;
        /// <summary>
        /// entityID is a plain int copied as entered, not a GameObject resolved through the
        /// conversion system.
        /// </summary>
        public int entityID;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new RewardData()
            {
                state = this.state,
                displayerId = this.displayerId,

                itemType = itemType,
                itemId = itemId,
                count = count,
                entityID = entityID,
            };
            dstManager.AddComponentData<RewardData>(entity, data);
        }
    }
}
