/*
 * During entity conversion, copies a checkpoint's initial state, open duration, index and
 * buff-added flag from the inspector into a CheckPointData component on the converted entity, all
 * unchanged and without validation.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class CheckPointDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public CheckPointData.State state;
        public float openDuration;
        public int index;
        public bool buffAddedFlag;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new CheckPointData()
            {
                state = this.state,
                openDuration = this.openDuration,
                index = this.index,
                buffAddedFlag = this.buffAddedFlag,
            };
            dstManager.AddComponentData(entity, data);
        }
    }
}
