/*
 * Adds a DeathRewardData component holding the chestId from the inspector to the converted entity;
 * the id is copied without any lookup or validation.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class DeathRewardDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public int chestId;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var deathRewardData = new DeathRewardData()
            {
                chestId = this.chestId,
            };
            dstManager.AddComponentData(entity, deathRewardData);
        }
    }
}
