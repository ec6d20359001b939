/*
 * Adds a MineRangeData component that describes a rectangle by row and column offset plus width
 * and height. The values are copied as entered, with no bounds or non-negative check.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class MineRangeDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public int offsetRow;
        public int offsetCol;
        public int width;
        public int height;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var mineRangeData = new MineRangeData
            {
                offsetRow = this.offsetRow,
                offsetCol = this.offsetCol,
                width = this.width,
                height = this.height,
            };
            dstManager.AddComponentData(entity, mineRangeData);
        }
    }
}
