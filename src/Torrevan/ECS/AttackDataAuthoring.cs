/*
 * During GameObject-to-entity conversion, copies the BigNumber attack value from the inspector
 * into a new AttackData component on the converted entity, unchanged.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Fenleno.Data;

    [DisallowMultipleComponent]
    internal class AttackDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public BigNumber attack;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var attackData = new AttackData()
            {
                attack = this.attack,
            };
            dstManager.AddComponentData(entity, attackData);
        }
    }
}
