/*
 * Copies a grid placement, given as row, column, width and height, into a CellPosData component
 * during conversion. The values are taken as entered, with no range or size check.
 */
namespace Torrevan.ECS
{
    using Unity.Entities;
    using UnityEngine;

    [DisallowMultipleComponent]
    internal class CellPosDataAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public int row;
        public int col;
        public int width;
        public int height;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var cellPosData = new CellPosData()
            {
                row = this.row,
                col = this.col,
                width = this.width,
                height = this.height,
            };
            dstManager.AddComponentData<CellPosData>(entity, cellPosData);
        }
    }
}
