/*
 * Turns a touch that begins and ends on the same Click-layer collider into a click, tracked across
 * frames through the isClicking flag on the singleton InputStateData entity. The system updates
 * before the drag and scroll systems, so they see the flag it sets in the same frame. A click is
 * cancelled once the touch moves onto another collider, or 5 or more screen units from where it
 * began. On release over the starting collider, an EventTrigger among its parents gets
 * OnPointerClick; otherwise an OnClick message goes up its hierarchy.
 */
using Torrevan.Display;
using Torrevan.UI;
using Unity.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using Fenleno.Utils;

namespace Torrevan.ECS
{
    [UpdateBefore(typeof(DragEntitySystem))]
    [UpdateBefore(typeof(ScrollPlanetSystem))]
    [UpdateBefore(typeof(ScrollGroundCameraSystem))]
    public class ClickEntitySystem : TorrevanSystem
    {
        private int layerMask;
        private Camera raycastCamera;

        /// <summary>
        /// Start point and collider of the current click, kept between frames.
        /// </summary>
        private Vector3 startScreenPos;
        private RaycastHit startHitInfo;

        protected override void OnCreate()
        {
            base.OnCreate();

            raycastCamera = Camera.main;
            layerMask = LayerMask.GetMask("Click");
        }

        protected override void OnUpdate()
        {
            // A finger over the UI starts nothing, but its release still ends the click.
            if (UITool.IsPointerOverUIObject() && !InputTool.GetTouchState(UnityEngine.TouchPhase.Ended))
            {
                return;
            }

            var inputEntity = GetSingletonEntity<InputStateData>();
            var data = GetComponent<InputStateData>(inputEntity);

            if (!data.isClicking)
            {
                // A click only starts when InputStateData reports idle.
                if (!data.IsIdle)
                {
                    return;
                }

                // Click begin
                if (InputTool.GetTouchState(UnityEngine.TouchPhase.Began) && InputTool.CheckRaycast(raycastCamera, layerMask, out startHitInfo))
                {
                    data.isClicking = true;
                    SetComponent(inputEntity, data);

                    startScreenPos = InputTool.GetInputScreenSpacePosition();
                }
            }
            else
            {
                // if no longer clicking, cancel
                if (InputTool.GetTouchState(UnityEngine.TouchPhase.Moved))
                {
                    // A squared distance of 25 is 5 screen units. Moving over empty space, with no
                    // hit, does not cancel the click.
                    if (InputTool.CheckRaycast(raycastCamera, layerMask, out RaycastHit curHitInfo) && (curHitInfo.collider != startHitInfo.collider || Vector3.SqrMagnitude(InputTool.GetInputScreenSpacePosition() - startScreenPos) >= 25))
                    {
                        data.isClicking = false;
                        SetComponent(inputEntity, data);
                    }
                }

                // click end
                if (InputTool.GetTouchState(UnityEngine.TouchPhase.Ended))
                {
                    // end but position is not correct, cancel
                    if (InputTool.CheckRaycast(raycastCamera, layerMask, out RaycastHit curHitInfo) && curHitInfo.collider == startHitInfo.collider)
                    {
                        var eventTriggers = curHitInfo.collider.GetComponentInParent<EventTrigger>();
                        if (eventTriggers != null)
                        {
                            // Called with null event data.
                            eventTriggers.OnPointerClick(null);
                        }
                        else
                        {
                            // startHitInfo.collider equals the current collider at this point.
                            startHitInfo.collider.SendMessageUpwards("OnClick", UnityEngine.SendMessageOptions.DontRequireReceiver);
                        }
                    }

                    data.isClicking = false;
                    SetComponent(inputEntity, data);
                }
            }
        }
    }
}
