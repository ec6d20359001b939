/*
 * A mining area placed relative to an entity's grid position; a non-positive width or height falls
 * back to the entity's footprint.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    public struct MineRangeData : IComponentData
    {
        public int offsetRow;
        public int offsetCol;
        public int width;
        public int height;

        public bool IsMineable(int row, int col, CellPosData cellPosData)
        {
            // The fallback is written into the fields, so later calls on this same value keep it.
            if (width <= 0)
                width = cellPosData.width;

            if (height <= 0)
                height = cellPosData.height;

            // Rows run downward from row minus offsetRow for height rows, and columns run
            // rightward from col plus offsetCol. At row 10, col 2, with offsetRow 1, offsetCol 0
            // and size 2x3, rows 7 to 9 and cols 2 to 3 qualify, and the center is (2.5, 8).
            return row <= cellPosData.row - offsetRow &&
                   row > cellPosData.row - offsetRow - height &&
                   col >= cellPosData.col + offsetCol &&
                   col < cellPosData.col + offsetCol + width;
        }

        public bool IsMineable(CellData cellData, CellPosData cellPosData)
        {
            return IsMineable(cellData.row, cellData.col, cellPosData);
        }

        public float2 GetCenter(CellPosData cellPosData)
        {
            if (width <= 0)
                width = cellPosData.width;

            if (height <= 0)
                height = cellPosData.height;

            return new float2(cellPosData.col + offsetCol + (width - 1f) / 2,
                cellPosData.row - offsetRow - (height - 1f) / 2);
        }
    }
}
