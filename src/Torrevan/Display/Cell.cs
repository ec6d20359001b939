/*
 * Serializable grid cell with integer column and row, a stick position, and the column and row as
 * a float vector.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
namespace Torrevan.Display
{
    [Serializable]
    public struct Cell
    {
        public int col;
        public int row;
        public Vector2 stickPosition;
        public Vector2 CellPosition => new float2(col, row);
    }
}
