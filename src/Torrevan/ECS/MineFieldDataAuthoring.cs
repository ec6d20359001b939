/*
 * Copies the born-animation duration and its play flag from the inspector into a MineFieldData
 * component on the converted entity during GameObject-to-entity conversion.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class MineFieldDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public float bornDuration;
        public bool playBornAnimFlag;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var mineFieldData = new MineFieldData
            {
                bornDuration = this.bornDuration,
                playBornAnimFlag = this.playBornAnimFlag
            };
            dstManager.AddComponentData(entity, mineFieldData);
        }
    }
}
