/*
 * Scrolls the ground camera vertically by supplying the hooks that ScrollSystemBase calls. The
 * position of a touch is the negated y of a normalized screen point. The scroll target is
 * cameraController.Position, hard-clamped to the camera path's MinPos and MaxPos. The base class
 * drives the whole flow: on touch it reads positions through CheckRaycast and GetPosition, then
 * eases the camera toward the clamped target by GetScrollSpeed. DisableAutoCreation means the
 * system exists only where it is created explicitly.
 */
using UnityEngine;
using Unity.Entities;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Profiling;
using Unity.Jobs;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;
using UnityEngine.AI;

namespace Torrevan.Display
{
    [UpdateAfter(typeof(StageCameraAnimationSystem))]
    [DisableAutoCreation]
    public class ScrollGroundCameraSystem : ScrollSystemBase
    {
        GroundCameraController cameraController;

        protected override void OnCreate()
        {
            base.OnCreate();

            // The controller is cached once at creation, so torrevanWorld.cameraController must
            // already be assigned by then.
            cameraController = torrevanWorld.cameraController;
        }

        protected override bool IsDebug()
        {
            return false;
        }

        /// <summary>
        /// When input forbids scrolling, any scroll in progress stops and the next drag re-anchors.
        /// Re-anchoring keeps the camera from jumping on resume.
        /// </summary>
        protected override bool IsScrollable()
        {
            var inputStateData = inputStateDataQuery.GetSingleton<InputStateData>();
            if (!inputStateData.IsScrollable)
            {
                isScrolling = false;
                shouldResetScrollParams = true;
                return false;
            }
            return true;
        }

        protected override float GetPosition(Vector3 worldPosition)
        {
            // Negating y reverses direction: a finger moving from y 0.4 to 0.6 gives positions
            // -0.4 to -0.6, a delta of -0.2 before it is multiplied by scrollScale.
            return -worldPosition.y;
        }

        protected override float GetTargetPosition()
        {
            return cameraController.Position;
        }

        protected override void SetTargetPosition(float position)
        {
            cameraController.Position = position;
        }

        protected override void SpringToEdge()
        {
            float prevTargetDstPosition = targetDstPosition;
            // A hard clamp with no overshoot. With MinPos 0 and MaxPos 10, a target of 12 becomes
            // 10, and the base class then eases the camera there.
            targetDstPosition = Mathf.Clamp(targetDstPosition, cameraController.path.MinPos, cameraController.path.MaxPos);

            if (IsDebug())
            {
                Debug.Log($"Scroll SpringToEdge from {prevTargetDstPosition} to {targetDstPosition}");
            }
        }

        protected override float GetScrollScale()
        {
            return cameraController.scrollScale;
        }

        protected override float GetScrollSpeed()
        {
            return cameraController.scrollSpeed;
        }

        protected override bool CheckRaycast(out RaycastHit hitInfo)
        {
            hitInfo = default;
            // No physics raycast is done here. hitInfo.point carries normalized screen
            // coordinates, which GetPosition then reads. Without touch input the method reports no
            // hit.
            if (Fenleno.Utils.InputTool.HasTouchInput())
            {
                hitInfo.point = Fenleno.Utils.InputTool.GetInputScreenSpacePositionNormalized();
                return true;
            }
            return false;
        }

        [ReadOnly] EntityQuery inputStateDataQuery;
        protected internal override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            inputStateDataQuery = GetEntityQuery(ComponentType.ReadOnly<InputStateData>());
        }
    }
}
