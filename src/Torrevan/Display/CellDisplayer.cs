/*
 * Places a grid-cell object on the world surface: InitWorld finds or creates its sticker, and
 * SetCell binds a cell and moves the sticker to that cell's stick position, facing up. Unless
 * isStatic is set, the cell is left out of static batching.
 */
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Mathematics;
using UnityEngine;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.Display
{
    public class CellDisplayer : DisplayerBase
    {
        public Cell cell;
        public Sticker sticker;
        public bool isStatic = false;

        public override bool IsSkipStaticBatching =>!isStatic;

        public override void InitWorld(TorrevanWorld world)
        {
            base.InitWorld(world);
            InitSticker(ref sticker);
        }
        public void SetCell(Cell cell)
        {
            this.cell = cell;
            sticker.cell = cell;
            sticker.SetPosition(cell.stickPosition);
            sticker.SetRotation(Vector2.up);
        }
        public void SetCell(int2 cellPos)
        {
            // int2 holds the column in x and the row in y, while GetCell takes the row first.
            SetCell(torrevanWorld.grid.GetCell(cellPos.y, cellPos.x));
        }
        
    }
}
