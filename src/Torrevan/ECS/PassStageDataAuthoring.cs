/*
 * During entity conversion, copies the initial pass-stage state and the isNotAffectGridScope flag
 * from the inspector into a PassStageData component on the converted entity, unchanged.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class PassStageDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public PassStageData.State state;
        public bool isNotAffectGridScope;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new PassStageData()
            {
                state = this.state,
                isNotAffectGridScope = this.isNotAffectGridScope,
            };
            dstManager.AddComponentData(entity, data);
        }
    }
}
