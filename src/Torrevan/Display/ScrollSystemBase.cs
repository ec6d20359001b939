/*
 * Turns single-touch drags into one-dimensional scrolling with release inertia, while subclasses
 * define what is scrolled and how a touch maps to a position. A touch that begins outside the UI
 * and hits CheckRaycast arms dragging. The first Moved frame with a hit anchors the start
 * positions, and later Moved frames set the destination from the drag distance times
 * GetScrollScale, clamped by SpringToEdge. When the touch ends, the last smoothed velocity decays
 * linearly to zero over inertiaDuration and keeps pushing the destination. While isScrolling is
 * set, every frame moves the target a GetScrollSpeed fraction of the remaining distance toward the
 * destination. The target snaps to the destination and stops once the two are approximately equal.
 * Scrolling halts while the stage is in InitFinish or a pass-stage animation is running.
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
    [UpdateAfter(typeof(StageCameraAnimationSystem))]
    public abstract class ScrollSystemBase : TorrevanSystem
    {
        /// <summary>
        /// Set only when a touch begins outside the UI and CheckRaycast reports a hit; it is
        /// cleared when the touch ends.
        /// </summary>
        bool isTouching;
        protected bool isScrolling;
        /// <summary>
        /// When set, the next Moved frame with a hit re-anchors the start positions instead of
        /// applying a delta, so the target never jumps by a stale offset.
        /// </summary>
        protected bool shouldResetScrollParams;
        RaycastHit touchMoveHitInfo;

        float touchStartPosition;
        float touchLastPosition; // 上一帧，用于计算滑动速率
        float touchCurPosition;
        float targetStartPosition;
        /// <summary>
        /// The position the target eases toward. Drag, inertia and each subclass's SpringToEdge all
        /// write it.
        /// </summary>
        protected float targetDstPosition;

        const float inertiaDuration = 0.95f; // 惯性时间 s

        float scrollVelocity; // 滑动速度 in delta of GetPosition()/s
        double timeTouchPhaseEnded;

        protected abstract bool IsDebug();
        protected abstract bool IsScrollable();
        protected abstract float GetPosition(Vector3 worldPosition);
        protected abstract float GetTargetPosition();
        protected abstract void SetTargetPosition(float position);
        protected abstract void SpringToEdge();
        protected abstract float GetScrollScale();
        protected abstract float GetScrollSpeed();
        protected abstract bool CheckRaycast(out RaycastHit hitInfo);

        protected override void OnUpdate()
        {
            var stageData = stageDataQuery.GetSingleton<StageData>();
            // Both scrolling and touching are cleared here, so any inertia still running is
            // dropped.
            if (stageData.State == StageData.StageState.InitFinish || stageData.passStageAnimState != StageData.PassStageAnimState.Idle)
            {
                isScrolling = false;
                isTouching = false;
                return;
            }
            if (!IsScrollable())
            {
                return;
            }

            bool isDebug = IsDebug();
            if (Fenleno.Utils.InputTool.GetTouchState(TouchPhase.Began))
            {
                // A touch that starts over UI returns at once, which also skips this frame's
                // inertia and easing step.
                if (Torrevan.UI.UITool.IsPointerOverUIObject())
                {
                    return;
                }
                // Only whether something was hit matters here; the hit data itself is discarded.
                isTouching = CheckRaycast(out RaycastHit hitInfo);
                shouldResetScrollParams = true;
                scrollVelocity = 0;
                isScrolling = false;
            }
            else if (Fenleno.Utils.InputTool.GetTouchState(TouchPhase.Ended))
            {
                isTouching = false;
                timeTouchPhaseEnded = UnityEngine.Time.time;
            }

            var inputStateData = inputStateDataQuery.GetSingleton<InputStateData>();
            // While input is flagged as clicking, drag movement is ignored.
            if (isTouching && !inputStateData.isClicking && Fenleno.Utils.InputTool.GetTouchState(TouchPhase.Moved))
            {
                if (CheckRaycast(out touchMoveHitInfo))
                {
                    // The first Moved frame only records the anchors and applies no movement, so
                    // the target cannot jump.
                    if (shouldResetScrollParams)
                    {
                        shouldResetScrollParams = false;
                        targetStartPosition = GetTargetPosition();
                        touchStartPosition = GetPosition(touchMoveHitInfo.point);
                        targetDstPosition = targetStartPosition;
                        touchLastPosition = touchStartPosition;
                        scrollVelocity = 0;
                        if (isDebug)
                        {
                            Debug.Log("Scroll touchStartPosition:" + touchStartPosition +
                                "    targetStartPosition:" + targetStartPosition + "    hitPoint:" + touchMoveHitInfo.point);
                        }
                    }
                    else
                    {
                        touchCurPosition = GetPosition(touchMoveHitInfo.point);
                        float deltaVelocity = (touchCurPosition - touchLastPosition) / UnityEngine.Time.deltaTime;
                        // Exponential smoothing that weights the newest sample by 0.8. A previous
                        // velocity of 10 and a new sample of 20 give 18.
                        scrollVelocity = 0.8f * deltaVelocity + 0.2f * scrollVelocity;
                        touchLastPosition = touchCurPosition;
                        // The destination follows the absolute drag from the anchor rather than
                        // summing per-frame steps. With targetStart 5, touchStart 1, touchCur 1.5
                        // and scale 2, the destination is 6.
                        float touchDelta = (touchCurPosition - touchStartPosition) * GetScrollScale();
                        targetDstPosition = targetStartPosition + touchDelta;
                        SpringToEdge();
                        if (isDebug)
                        {
                            Debug.Log("Scroll touchCurPosition:" + touchCurPosition + "    delta:" + touchDelta + "    scrollVelocity:" + scrollVelocity
                                + "    targetDstPosition:" + targetDstPosition + "    hitPoint:" + touchMoveHitInfo.point);
                        }
                    }
                    isScrolling = true;
                }
                else
                {
                    // If the ray loses its hit mid-drag, the anchors are rebuilt when hits resume.
                    shouldResetScrollParams = true;
                }
            }

            if (isScrolling)
            {
                if (!isTouching && scrollVelocity != 0)
                {
                    // Inertia decays linearly from scrollVelocity to 0 because Mathf.Lerp clamps
                    // t. At velocity 10, 0.475 s after release t is 0.5, so the destination moves
                    // at 5 units per second; after 0.95 s it stops.
                    float t = (float)(UnityEngine.Time.time - timeTouchPhaseEnded) / inertiaDuration;
                    float delta = Mathf.Lerp(scrollVelocity, 0, t);
                    targetDstPosition += delta * UnityEngine.Time.deltaTime;
                    if (isDebug)
                    {
                        Debug.Log("Scroll to targetDstPosition:" + targetDstPosition);
                    }
                    if (t >= 1)
                    {
                        scrollVelocity = 0;
                    }
                    // The destination is clamped after every inertia step so inertia cannot carry
                    // it past the subclass limits.
                    SpringToEdge();
                }
                // Snapping to the destination ends the asymptotic easing, which would otherwise
                // never reach it exactly.
                if (Mathf.Approximately(GetTargetPosition(), targetDstPosition))
                {
                    isScrolling = false;
                    SetTargetPosition(targetDstPosition);
                    if (isDebug)
                    {
                        Debug.Log("Stop scrolling");
                    }
                }
                else
                {
                    // Each frame moves the target a fixed fraction of the remaining distance. With
                    // a speed of 0.2, a target at 0 and a destination of 10, the target goes to 2,
                    // then 3.6.
                    float targetPosition = Mathf.Lerp(GetTargetPosition(), targetDstPosition, GetScrollSpeed());
                    SetTargetPosition(targetPosition);
                    if (isDebug)
                    {
                        Debug.Log($"Scroll SetTargetPosition:{targetPosition} targetDstPosition:" + targetDstPosition);
                    }
                }
            }
        }

        [ReadOnly] EntityQuery stageDataQuery;
        [ReadOnly] EntityQuery inputStateDataQuery;
        protected internal override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            stageDataQuery = GetEntityQuery(ComponentType.ReadOnly<StageData>());
            inputStateDataQuery = GetEntityQuery(ComponentType.ReadOnly<InputStateData>());
        }
    }
}
