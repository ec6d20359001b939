/*
 * One grid cell as a buffer element: Entity.Null means empty, a negative row or column marks a
 * not-found cell, and Position puts column in x and row in y.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    /// <summary>
    /// 存储一个格子的信息
    /// </summary>
    public struct CellData : IBufferElementData
    {
        public int col;
        public int row;
        public Entity entity;


        public bool IsEmpty()
        {
            return entity == Entity.Null;
        }

        public override string ToString()
        {
            return $"[{row}, {col}]";
        }

        public int2 Position => new int2(col, row);

        public bool IsValid => row >= 0 && col >= 0;
    }
}
