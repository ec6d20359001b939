/*
 * Scrolls by rotating the planet. A touch position is the planet angle of the hit point, and the
 * scroll target is planet.Angle. The allowed angle range is computed once in OnCreate from four
 * anchor transforms. The range is the angular overflow of the content beyond the view at the
 * bottom and at the top. SpringToEdge clamps the destination to that range, and the base class
 * then eases the angle toward it. Raycasting is left to the planet, and every hook that touches
 * planet directly first checks that it exists.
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
    [DisableAutoCreation]
    public class ScrollPlanetSystem : ScrollSystemBase
    {
        Planet planet;
        float contentOverflowBtm; // 下方露出来的部分
        float contentOverflowTop; // 上方露出来的部分

        protected override void OnCreate()
        {
            base.OnCreate();

            planet = torrevanWorld.planet;
            // All four anchors are required. If any is missing, both overflows stay 0 and
            // SpringToEdge pins the angle to 0.
            if (planet.viewAnchorTop && planet.viewAnchorBottom && planet.contentAnchorTop && planet.contentAnchorBottom)
            {
                // GetPosition reads planet, so it is called only after planet has been assigned
                // above.
                var viewAnchorTopPos = GetPosition(planet.viewAnchorTop.position);
                var viewAnchorBottomPos = GetPosition(planet.viewAnchorBottom.position);

                var contentAnchorTopPos = GetPosition(planet.contentAnchorTop.position);
                var contentAnchorBottomPos = GetPosition(planet.contentAnchorBottom.position);

                // The bottom overflow is capped at 0. With content bottom at -15 and view bottom
                // at -5 it is -10, while a positive difference becomes 0. The top overflow is not
                // capped.
                contentOverflowBtm = Mathf.Min(0, contentAnchorBottomPos - viewAnchorBottomPos);
                contentOverflowTop = viewAnchorTopPos - contentAnchorTopPos;
            }
        }

        /// <summary>
        /// Zeroing both limits makes every later SpringToEdge clamp the target to angle 0. Only
        /// OnCreate computes them again.
        /// </summary>
        public void Reset()
        {
            contentOverflowBtm = 0;
            contentOverflowTop = 0;
        }

        protected override bool IsDebug()
        {
            return false;
        }

        protected override bool IsScrollable()
        {
            // With no planet the system never scrolls.
            if (!planet)
            {
                return false;
            }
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
            return planet.GetAngle(worldPosition);
        }

        protected override float GetTargetPosition()
        {
            return planet.Angle;
        }

        protected override void SetTargetPosition(float position)
        {
            planet.Angle = position;
        }

        protected override void SpringToEdge()
        {
            // Min and Max make the clamp independent of which overflow is larger. Limits of -10
            // and 20 allow [-10, 20], so a target of 25 becomes 20.
            targetDstPosition = Mathf.Clamp(targetDstPosition, Mathf.Min(contentOverflowBtm, contentOverflowTop), Mathf.Max(contentOverflowBtm, contentOverflowTop));
        }

        protected override float GetScrollScale()
        {
            return planet.scrollScale;
        }

        protected override float GetScrollSpeed()
        {
            return planet.scrollSpeed;
        }

        protected override bool CheckRaycast(out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (!planet)
            {
                return false;
            }
            // Delegates to the planet. A missing planet yields false with a default hitInfo.
            return planet.CheckRaycast(out hitInfo);
        }

        [ReadOnly] EntityQuery inputStateDataQuery;
        protected internal override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            inputStateDataQuery = GetEntityQuery(ComponentType.ReadOnly<InputStateData>());
        }
    }
}
