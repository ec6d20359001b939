/*
 * Places an entity on the grid by anchor column and row plus a footprint in cells, and converts to
 * and from a comma-separated string.
 */
using Unity.Entities;
using Unity.Mathematics;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    public struct CellPosData : IComponentData
    {
        public int row;
        public int col;
        public int width;
        public int height;

        public static implicit operator string(CellPosData cellPosData)
        {
            // Writes "col,row" and appends ",width,height" only for footprints larger than 1x1.
            var posStr = $"{cellPosData.col},{cellPosData.row}";
            if (cellPosData.width > 1 || cellPosData.height > 1)
            {
                posStr += $",{cellPosData.width},{cellPosData.height}";
            }

            return posStr;
        }

        public static implicit operator CellPosData(string str)
        {
            var splitted = StringTool.SplitToIntArray(str, ',');
            // Fewer than two numbers yields row and col -1 with zero size, so IsValid is false. A
            // missing width or height defaults to 1, so "3,4" gives a 1x1 at col 3, row 4.
            if (splitted.Length >= 2)
            {
                return new CellPosData
                {
                    col = splitted[0],
                    row = splitted[1],
                    width = splitted.Length > 2 ? splitted[2] : 1,
                    height = splitted.Length > 3 ? splitted[3] : 1
                };
            }

            return new CellPosData
            {
                row = -1,
                col = -1,
                width = 0,
                height = 0
            };
        }

        public int2 Position => new int2(col, row);

        /// <summary>
        /// Width extends toward higher columns and height toward lower rows: width 2 and height 3
        /// at col 3, row 4 give (3.5, 3).
        /// </summary>
        public float2 Center => new float2(col + (width - 1f) / 2, row - (height - 1f) / 2);

        public bool IsValid => row >= 0 && col >= 0;
    }
}
