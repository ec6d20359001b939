/*
 * Copies the beAttacked flag and an int4 time value from the inspector into a RemainTimeData
 * component during conversion; all four int components pass through unchanged.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Unity.Mathematics;

    [DisallowMultipleComponent]
    internal class RemainTimeDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public bool beAttacked;
        public int4 time;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var remainTimeData = new RemainTimeData()
            {
                beAttacked = this.beAttacked,
                time = this.time,
            };
            dstManager.AddComponentData(entity, remainTimeData);
        }
    }
}
