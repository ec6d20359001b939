/*
 * Links a displayer's entity to a grid cell. Init takes the grid from the displayer's world and
 * lets the displayer prepare the sticker. UpdateCell then reads the entity's row and column from
 * the ECS world and looks up the stored cell. The sticker moves to that cell's stick position
 * unless the caller defers the move.
 */
using Torrevan.ECS;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Torrevan.Display
{
    public class PlanetGridElement : MonoBehaviour
    {
        public Sticker sticker;

        private DisplayerBase displayer;
        private Grid grid;

        public Cell cell;
        public Cell[] cells; // occupy cells

        public void Init(DisplayerBase displayer)
        {
            this.displayer = displayer;
            this.grid = displayer.torrevanWorld.grid;

            // Passed by ref, so the displayer may replace the sticker reference.
            displayer.InitSticker(ref this.sticker);
        }

        /// <summary>
        /// 保证displayer初始化完跑
        /// </summary>
        public CellData GetCellData()
        {
            return displayer.torrevanWorld.GetCellDataFromGridEntity(displayer.entity);
        }

        public void UpdateCell(bool moveImmediately = true)
        {
            var cellData = GetCellData();
            // Grid.GetCell(int,int) does no range check, so the entity's cell data must lie inside
            // the grid.
            this.cell = grid.GetCell(cellData.row, cellData.col);

            if (moveImmediately)
            {
                // With moveImmediately false, only cell changes; the sticker stays where it is.
                sticker.SetPosition(this.cell.stickPosition);
            }
        }

        public Vector2 GetCellStickPosition()
        {
            return cell.stickPosition;
        }

        public Vector2 GetStickPosition()
        {
            return sticker.GetPosition();
        }

        public void SetStickPosition(Vector2 pos)
        {
            sticker.SetPosition(pos);
        }
    }
}
