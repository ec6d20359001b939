/*
 * During conversion, copies a mine well's initial state, its id and its mine field card auto level
 * from the inspector into a MineWellsData component on the converted entity, unchanged.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class MineWellsDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public MineWellsData.State state;
        public int mineWellsId;
        public int mineFieldCardAutoLevel;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new MineWellsData()
            {
                state = this.state,
                mineWellsId = this.mineWellsId,
                mineFieldCardAutoLevel = this.mineFieldCardAutoLevel,
            };
            dstManager.AddComponentData(entity, data);
        }
    }
}
