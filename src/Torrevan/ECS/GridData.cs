/*
 * Describes a row-major cell grid whose CellData buffer lives on entity. It reads or writes cells
 * by row and column, or finds the cell holding a given entity.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    public struct GridData : IComponentData
    {
        /// <summary>
        /// 行数（纵向）
        /// </summary>
        public int rowCount;

        // 列数（横向）
        public int columnCount;

        public Entity entity;

        public CellData GetCellData(EntityManager entityManager, int row, int col)
        {
            return GetCellData(GetCellDataBuffer(entityManager), row, col);
        }

        public CellData GetCellData(DynamicBuffer<CellData> buffer, int row, int col)
        {
            // Row-major index: with columnCount 4, row 2 and col 1 give 9. Only the flattened
            // index is range-checked, and an index outside the buffer returns a cell with row and
            // col -1.
            var index = row * columnCount + col;
            return index >= 0 && index < buffer.Length
                ? buffer.ElementAt(row * columnCount + col)
                : new CellData { row = -1, col = -1 };
        }

        public CellData GetCellData(EntityManager entityManager, Entity cellElementEntity)
        {
            var buffer = GetCellDataBuffer(entityManager);
            return GetCellData(buffer, cellElementEntity);
        }

        /// <summary>
        /// A linear scan that returns the first match, so passing Entity.Null finds the first empty
        /// cell; no match returns a cell with row and col -1.
        /// </summary>
        public CellData GetCellData(DynamicBuffer<CellData> buffer, Entity cellElementEntity)
        {
            // 要求先判断实体类型
            foreach (var cellData in buffer)
                if (cellData.entity == cellElementEntity)
                    return cellData;

            return new CellData { row = -1, col = -1 };
        }

        public DynamicBuffer<CellData> GetCellDataBuffer(EntityManager entityManager)
        {
            return entityManager.GetBuffer<CellData>(entity);
        }

        public void SetCellDataEntity(EntityManager entityManager, int row, int col, Entity entity)
        {
            SetCellDataEntity(GetCellDataBuffer(entityManager), row, col, entity);
        }

        public void SetCellDataEntity(DynamicBuffer<CellData> buffer, int row, int col, Entity entity)
        {
            // Uses the same index with no range check, so row and col must land inside the buffer.
            var index = row * columnCount + col;
            var cellData = buffer[index];
            cellData.entity = entity;
            buffer[index] = cellData;
        }

        public void SetCellDataEntity(EntityManager entityManager, CellData cellData, Entity entity)
        {
            SetCellDataEntity(entityManager, cellData.row, cellData.col, entity);
        }

        public bool IsInGrid(int2 cellPosition)
        {
            // x is the column and y the row, matching CellData.Position.
            return IsInGrid(cellPosition.y, cellPosition.x);
        }

        public bool IsInGrid(int row, int col)
        {
            return row >= 0 && row < rowCount && col >= 0 && col < columnCount;
        }
    }
}
