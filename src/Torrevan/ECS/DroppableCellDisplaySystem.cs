/*
 * Shows a marker cell at DragEntityData.droppableCellPos in any drag state other than Idle, and
 * hides it when the state is Idle. The marker displayer is fetched from the entity controller the
 * first time it is needed and reused after that. The system updates after DragWorkerSystem.
 */
using Unity.Entities;
using UnityEngine;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(DragWorkerSystem))]
    public class DroppableCellDisplaySystem : TorrevanSystem
    {
        private Display.Grid grid;
        private Display.CellDisplayer droppableCell;

        protected override void OnCreate()
        {
            base.OnCreate();

            grid = torrevanWorld.grid;
        }

        protected override void OnUpdate()
        {
            var dragEntity = GetSingletonEntity<DragEntityData>();
            var dragData = GetComponent<DragEntityData>(dragEntity);
            if (dragData.state != DragEntityData.State.Idle)
            {
                if (!droppableCell)
                {
                    // The cast throws if the returned displayer is not a CellDisplayer.
                    droppableCell = (Display.CellDisplayer)torrevanWorld.entityController.GetDisplayer(Data.Enum.EntityType.Cell, Data.Enum.EntityID.CELL_DRAG);
                }

                if (!droppableCell.gameObject.activeSelf)
                {
                    droppableCell.gameObject.SetActive(true);
                }

                var droppableCellPos = dragData.droppableCellPos;
                // droppableCellPos is (column,row), so y is the row. Grid.GetCell(int,int) does no
                // range check.
                var cell = grid.GetCell(droppableCellPos.y, droppableCellPos.x);
                droppableCell.SetCell(cell);
            }
            else
            {
                if (droppableCell && droppableCell.gameObject.activeSelf)
                {
                    droppableCell.gameObject.SetActive(false);
                }
            }
        }
    }
}
