/*
 * Drags entities that carry DragTag. When a touch begins over both the planet and a Drag-layer
 * collider, it records the displayer and fills the singleton DragEntityData with the PickUp state
 * and starting cells. While the touch moves, the touch's movement in stick coordinates is added to
 * the entity's start stick position and sent to the displayer as a target. Every dragging frame
 * writes the displayer's hover position, cell and occupant back to DragEntityData. Release sets
 * the Dropping state and clears isDragging.
 */
using Torrevan.Data.Enum;
using Torrevan.Display;
using Torrevan.UI;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    public class DragEntitySystem : TorrevanSystem
    {
        private bool isDebug = false;

        private int dragLayerMask;
        private int planetLayerMask;
        public Display.Grid grid;
        private Collider planetCollider;
        private Camera raycastCamera;

        public DisplayerBase dragDisplayer;

        /// <summary>
        /// Set when a move raycast misses the planet, so the next hit rebases the drag instead of
        /// jumping.
        /// </summary>
        private bool shouldResetDragParams;
        /// <summary>
        /// Baseline pair: the finger and the entity in stick space at the last reset.
        /// </summary>
        private Vector2 dragStartTouchStickPos;
        private Vector2 dragStartEntityStickPos;

        protected override void OnCreate()
        {
            base.OnCreate();

            this.grid = torrevanWorld.grid;

            dragLayerMask = LayerMask.GetMask("Drag");
            planetLayerMask = LayerMask.GetMask("Planet");

            raycastCamera = Camera.main;
            planetCollider = torrevanWorld.planetGameObject.GetComponentInChildren<Collider>();
        }

        protected override void OnUpdate()
        {
            // A finger over the UI starts and moves nothing, but its release still ends the drag.
            if (UITool.IsPointerOverUIObject() && !InputTool.GetTouchState(UnityEngine.TouchPhase.Ended))
            {
                return;
            }

            var inputEntity = GetSingletonEntity<InputStateData>();
            var data = GetComponent<InputStateData>(inputEntity);

            if (!data.isDragging)
            {
                // A drag only starts when InputStateData allows it.
                if (!data.IsCanStartDrag)
                {
                    return;
                }

                // try select a entity
                if (InputTool.GetTouchState(UnityEngine.TouchPhase.Began))
                {
                    // Needs a planet hit for the touch baseline and a Drag-layer hit to pick the
                    // entity. The Drag ray uses Camera.main; the planet ray uses the cached
                    // camera.
                    if (CheckRaycast(out var startTouchHitInfo) && InputTool.CheckRaycast(Camera.main, dragLayerMask, out var hitInfo))
                    {
                        var dragDisplayer = hitInfo.collider.GetComponentInParent<DisplayerBase>();
                        // Only displayers with a live entity that carries DragTag start a drag.
                        if (dragDisplayer && dragDisplayer.entity != Entity.Null && HasComponent<DragTag>(dragDisplayer.entity))
                        {
                            this.dragDisplayer = dragDisplayer;
                            data.isDragging = true;
                            SetComponent(inputEntity, data);

                            var dragCellData = GetCellData(this.dragDisplayer.entity);
                            var dragEntityEntity = GetSingletonEntity<DragEntityData>();
                            var dragEntityData = GetComponent<DragEntityData>(dragEntityEntity);

                            dragEntityData.Reset();
                            dragEntityData.state = DragEntityData.State.PickUp;
                            dragEntityData.draggingEntity = dragDisplayer.entity;
                            // int2 is (column,row), matching the normalized order of x = column, y
                            // = row.
                            dragEntityData.draggingEntityOccupyCellPos = new int2(dragCellData.col, dragCellData.row);
                            dragEntityData.pickUpPos = grid.WorldPositionToNormalizedPosition(dragDisplayer.CachedTransform.position);
                            dragEntityData.hoverPos = dragEntityData.pickUpPos;
                            dragEntityData.hoverCellPos = dragEntityData.draggingEntityOccupyCellPos;
                            // At pick-up, the hover and droppable cells both equal the occupied
                            // cell.
                            dragEntityData.droppableCellPos = dragEntityData.hoverCellPos;

                            SetComponent(dragEntityEntity, dragEntityData);

                            ResetDragParams(startTouchHitInfo);

                            if (isDebug)
                            {
                                Debug.Log($"Start Drag:{dragDisplayer.name}");
                            }
                        }
                    }
                }
            }
            else
            {
                // While a click is being tracked, touch movement is not applied to the entity, but
                // the hover data below still updates.
                if (!data.isClicking)
                {
                    // during drag
                    if (InputTool.GetTouchState(UnityEngine.TouchPhase.Moved))
                    {
                        if (CheckRaycast(out var moveTouchHitInfo))
                        {
                            if (shouldResetDragParams)
                            {
                                ResetDragParams(moveTouchHitInfo);
                            }
                            else
                            {
                                var touchStickPos = grid.WorldPositionToStickPosition(moveTouchHitInfo.point);
                                var touchStickDelta = touchStickPos - dragStartTouchStickPos;
                                // Example: touch start (3,4), touch now (5,4), entity start
                                // (10,10) gives target (12,10), so the offset between finger and
                                // entity stays fixed.
                                var curEntityStickPos = dragStartEntityStickPos + touchStickDelta;

                                // The hover data below is read from the displayer's transform, not
                                // from this target.
                                dragDisplayer.SendMessage("SetTargetStickPosition", curEntityStickPos, SendMessageOptions.DontRequireReceiver);

                                if (isDebug)
                                {
                                    Debug.Log($"Dragging curTouchStickPos:{touchStickPos} delta:{touchStickDelta} curEntityStickPos:{curEntityStickPos}");
                                }
                            }
                        }
                        else
                        {
                            shouldResetDragParams = true;
                        }
                    }
                }

                {
                    var dragEntityEntity = GetSingletonEntity<DragEntityData>();
                    var dragEntityData = GetComponent<DragEntityData>(dragEntityEntity);

                    var hoverWorldPos = dragDisplayer.CachedTransform.position;
                    dragEntityData.hoverPos = grid.WorldPositionToNormalizedPosition(hoverWorldPos);
                    // Rounding before the int2 conversion picks the nearest cell; for example,
                    // (2.6,0.4) becomes (3,0).
                    dragEntityData.hoverCellPos = new int2(math.round(dragEntityData.hoverPos));
                    var hoverCell = grid.GetCell(hoverWorldPos);
                    // hoverCell can lie outside the grid; its row and column are passed on
                    // unchanged.
                    var hoverCellData = GetCellData(hoverCell.row, hoverCell.col);
                    dragEntityData.hoverEntity = hoverCellData.entity;
                    dragEntityData.droppableCellPos = dragEntityData.hoverCellPos;

                    // during dragging end touch
                    if (InputTool.GetTouchState(UnityEngine.TouchPhase.Ended))
                    {
                        // Release ends the drag in InputStateData before DragEntityData is marked
                        // Dropping.
                        data.isDragging = false;
                        SetComponent(inputEntity, data);

                        dragEntityData.state = DragEntityData.State.Dropping;
                        SetComponent(dragEntityEntity, dragEntityData);

                        if (isDebug)
                        {
                            Debug.Log($"Stop Drag:{dragDisplayer.name} hoverPos:{dragEntityData.hoverPos}");
                        }

                        dragDisplayer = null;
                    }
                    else
                    {
                        // While dragging continues, the hover data is written back every frame.
                        SetComponent(dragEntityEntity, dragEntityData);
                    }
                }
            }
        }

        private void ResetDragParams(RaycastHit hitInfo)
        {
            shouldResetDragParams = false;
            // Both baselines are taken in the same frame, so the first move afterwards gives a
            // zero delta. The displayer's target is also set to its current spot.
            dragStartTouchStickPos = grid.WorldPositionToStickPosition(hitInfo.point);
            dragStartEntityStickPos = grid.WorldPositionToStickPosition(dragDisplayer.CachedTransform.position);
            dragDisplayer.SendMessage("SetTargetStickPosition", dragStartEntityStickPos, SendMessageOptions.DontRequireReceiver);

            if (isDebug)
            {
                Debug.Log($"Reset Drag: dragStartTouchStickPos:{dragStartTouchStickPos} dragStartEntityStickPos:{dragStartEntityStickPos}");
            }
        }

        private bool CheckRaycast(out RaycastHit hitInfo)
        {
            hitInfo = default;

            // Requires the planet collider found in OnCreate, though the ray is tested against the
            // whole Planet layer.
            if (!planetCollider || !raycastCamera)
            {
                return false;
            }

            return InputTool.CheckRaycast(raycastCamera, planetLayerMask, out hitInfo);
        }
    }
}
