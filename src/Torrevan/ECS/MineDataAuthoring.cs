/*
 * During conversion, adds a MineData component holding the mine type and initial state chosen in
 * the inspector; both are copied unchanged onto the converted entity.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;
    using Torrevan.Data.Enum;

    [DisallowMultipleComponent]
    internal class MineDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public MineType mineType;
        public MineData.State state;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new MineData()
            {
                mineType = this.mineType,
                state = this.state,
            };
            dstManager.AddComponentData(entity, data);
        }
    }
}
