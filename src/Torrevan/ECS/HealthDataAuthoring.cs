/*
 * Copies full health, current health and damage, all BigNumber values, into a HealthData component
 * during conversion. Nothing here keeps current health within full health or derives one value
 * from another.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class HealthDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public BigNumber fullHealth;
        public BigNumber currentHealth;
        public BigNumber damage;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var healthData = new HealthData()
            {
                fullHealth = this.fullHealth,
                currentHealth = this.currentHealth,
                damage = this.damage,
            };
            dstManager.AddComponentData<HealthData>(entity, healthData);
        }
    }
}
