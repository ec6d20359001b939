/*
 * Shows a worker entity on the planet grid and manages its helpers: a level label, a flag pointing
 * at the mine target, a mergeable-cell marker, and a level-specific WorkerRenderer that plays the
 * walk, work and idle animations. Each late frame it reads MergeData, UnloadData and TargetData.
 * During unload trips it follows the ECS grid position; while unloading it faces the base field;
 * otherwise it glides to its target stick position and works when it has a mine target.
 * UpdateDisplay and the drag callbacks set that target, and a stage-clear animation pauses all of
 * this.
 */
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
namespace Torrevan.Display
{
    [RequireComponent(typeof(PlanetGridElement))]
    public class WorkerDisplayer : DisplayerBase
    {
        public PlanetGridElement gridElement;
        /// <summary>
        /// This is the fraction of the remaining distance covered per frame through Vector2.Lerp,
        /// not a speed in units per second; dragMoveSpeed replaces it while dragging.
        /// </summary>
        public float moveSpeed = 0.1f;
        public float dragMoveSpeed = 0.5f;
        public Vector3 levelOffset = new Vector3(0f, -0.1f, -0.9f);
        [HideInInspector]
        public bool isPlayingStageClearAnimation;

        /// <summary>
        /// The stick position LateUpdate glides toward; it is set from the cell on init, on refresh
        /// and after a drag.
        /// </summary>
        private Vector2 targetStickPos;
        private LevelDisplayer levelDisplayer;
        private FlagDisplayer flagDisplayer;
        private CellDisplayer mergeableCellDisplayer;
        [HideInInspector]
        public WorkerRenderer workerRenderer;
        private bool isDragging;
        /// <summary>
        /// The merge state seen on the previous frame; it starts at the enum default, so the first
        /// frame acts only if the state differs from that default.
        /// </summary>
        private MergeData.State lastMergeState;

        /// <summary>
        /// Looked up on first use by RotateWorkerRendererToBaseField; Entity.Null means it has not
        /// been looked up yet.
        /// </summary>
        private Entity baseFieldEntity;
        private void Awake()
        {
            if (gridElement == null)
            {
                gridElement = GetComponent<PlanetGridElement>();
            }
        }
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            gridElement.Init(this);
            // The target starts at the current stick position, so LateUpdate does not move the
            // worker until a cell update.
            SetTargetStickPosition(gridElement.GetStickPosition());

            // Level
            if (!levelDisplayer)
            {
                levelDisplayer = (LevelDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_LEVEL);
                levelDisplayer.SetParent(transform);
            }
            levelDisplayer.InitEntity(entity);
            levelDisplayer.CachedTransform.localPosition = levelOffset;

            // Flag
            if (!flagDisplayer)
            {
                flagDisplayer = (FlagDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.Cell, EntityID.CELL_FLAG);
                // The flag starts hidden; LateUpdate shows it only when the worker has a mine
                // target and is on an unload trip or unloading.
                flagDisplayer.gameObject.SetActive(false);
            }
        }

        public void SetPlayStageClearAnimation(bool isPlayingStageClearAnimation)
        {
            this.isPlayingStageClearAnimation = isPlayingStageClearAnimation;
            // While the animation plays, the sticker is disabled and the level label hidden, and
            // LateUpdate and UpdateDisplay return early.
            gridElement.sticker.enabled = !isPlayingStageClearAnimation;
            levelDisplayer.gameObject.SetActive(!isPlayingStageClearAnimation);
        }

        public override void OnRecycle()
        {
            base.OnRecycle();
            // The renderer and flag go back to the controller and are cleared, so the next
            // UpdateDisplay or InitEntity fetches fresh ones; the level label and mergeable marker
            // stay attached.
            if (workerRenderer)
            {
                workerRenderer.SetParent(null);
                torrevanWorld.entityController.RecycleDisplayer(workerRenderer);
                workerRenderer = null;
            }
            if (flagDisplayer)
            {
                torrevanWorld.entityController.RecycleDisplayer(flagDisplayer);
                flagDisplayer = null;
            }
            // Clears the stage-clear mode so a reused displayer starts out normal.
            SetPlayStageClearAnimation(false);
        }
        private void LateUpdate()
        {
            if (!IsWorldPlaying() || entity == Entity.Null)
            {
                return;
            }
            if (isPlayingStageClearAnimation)
            {
                return;
            }

            // Merge
            MergeData mergeData = torrevanWorld.entityManager.GetComponentData<MergeData>(entity);
            // Acts only when the merge state changes: leaving Wait hides the marker, and entering
            // Wait shows it, fetching it the first time and parenting it at the worker's origin
            // with no rotation.
            if (lastMergeState != mergeData.state)
            {
                if (lastMergeState == MergeData.State.Wait && mergeableCellDisplayer)
                {
                    // 退出MergeState.Wait状态, 隐藏可合并Cell显示器
                    mergeableCellDisplayer.gameObject.SetActive(false);
                }

                lastMergeState = mergeData.state;
                if (lastMergeState == MergeData.State.Wait)
                {
                    if (!mergeableCellDisplayer)
                    {
                        mergeableCellDisplayer = (CellDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.Cell, EntityID.CELL_MERGEABLE);
                        mergeableCellDisplayer.CachedTransform.SetParent(CachedTransform);
                        mergeableCellDisplayer.CachedTransform.localPosition = Vector3.zero;
                        mergeableCellDisplayer.CachedTransform.localRotation = Quaternion.identity;
                    }
                    mergeableCellDisplayer.gameObject.SetActive(true);
                }
            }

            UnloadData unloadData = torrevanWorld.entityManager.GetComponentData<UnloadData>(entity);

            if (flagDisplayer)
            {
                // The flag shows only when there is a mine target and the worker is moving to the
                // unload point, moving back or unloading.
                flagDisplayer.gameObject.SetActive(HasMineTarget() && (unloadData.state == UnloadData.State.MoveToUnloadPoint || unloadData.state == UnloadData.State.MoveBack || unloadData.state == UnloadData.State.Unloading));
            }
            if (flagDisplayer && flagDisplayer.gameObject.activeSelf)
            {
                DragEntityData dragEntityData = torrevanWorld.GetSingleton<DragEntityData>();
                // The flag itself is hidden while the drag singleton reports Dragging; the arrow
                // is still turned toward the target.
                flagDisplayer.SetFlagVisible(dragEntityData.state != DragEntityData.State.Dragging);
                flagDisplayer.SetMergeable(false);
                RotateFlagToTarget();
            }

            // WorkerRenderer根据 unloadData 和 历史目标锁定目标 来播动作
            if (unloadData.state == UnloadData.State.MoveToUnloadPoint || unloadData.state == UnloadData.State.MoveBack)
            {
                // During an unload trip the ECS grid position places the worker directly,
                // bypassing the target glide below.
                float2 curStickPosition = torrevanWorld.grid.NormalizedPositionToStickPosition(unloadData.curGridPos);
                gridElement.SetStickPosition(curStickPosition);
                // Facing comes from the step since the last grid position; for example, (3,2)
                // after (2,2) gives (1,0).
                Vector2 thisMoveDir = unloadData.curGridPos - unloadData.lastGridPos;
                if (thisMoveDir.Equals(Vector2.zero))
                {
                    // 第一个周期还没开始? 使用上一帧朝向
                    if (workerRenderer)
                    {
                        thisMoveDir = workerRenderer.Forward;
                    }
                    else
                    {
                        // 上一帧也没有? 使用初始的WorkerRenderer朝向
                        thisMoveDir = Vector2.down;
                    }
                }
                workerRenderer.SetRotation(thisMoveDir);
                // The outbound trip uses the carrying walk and the return trip the plain walk; the
                // early return skips the idle and work handling below.
                workerRenderer.PlayAnim(unloadData.state == UnloadData.State.MoveToUnloadPoint ? WorkerRenderer.Anim.WorkWalk : WorkerRenderer.Anim.Walk);
                return;
            }
            if (unloadData.state == UnloadData.State.Unloading)
            {
                // While unloading, the worker keeps its position, faces the base field and still
                // plays the carrying walk.
                RotateWorkerRendererToBaseField();
                workerRenderer.PlayAnim(WorkerRenderer.Anim.WorkWalk);
                return;
            }

            WorkerRenderer.Anim renderAnim = WorkerRenderer.Anim.Idle;
            // 未到达目标位置时移动
            if (Vector3.SqrMagnitude(gridElement.GetStickPosition() - targetStickPos) >= 0.001f)
            {
                // WorkerRenderer位置根据 grid.cellPosition 和 targetStickPosition 来播动作
                gridElement.SetStickPosition(Vector2.Lerp(gridElement.GetStickPosition(), targetStickPos, isDragging ? dragMoveSpeed : moveSpeed));
            }
            else
            {
                if (!isDragging)
                {
                    TargetData targetData = torrevanWorld.entityManager.GetComponentData<TargetData>(entity);
                    // 当前有目标时播放工作动作(只要有目标就工作)
                    if (targetData.mineTarget != Entity.Null)
                    {
                        renderAnim = WorkerRenderer.Anim.Work;
                    }
                }
            }
            // Idle while gliding or dragging; Work only when the worker has settled, is not being
            // dragged and has a mine target.
            workerRenderer.PlayAnim(renderAnim);
            if (!isDragging)
            {
                // Facing is left alone during a drag and turned back toward the target by
                // OnDragFinish.
                RotateWorkerRendererToTarget();
            }
        }

        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            if (torrevanWorld == null || entity == Entity.Null)
            {
                return;
            }
            if (isPlayingStageClearAnimation)
            {
                return;
            }
            UnloadData unloadData = torrevanWorld.entityManager.GetComponentData<UnloadData>(entity);
            // During unload trips and unloading, LateUpdate places the worker from UnloadData, so
            // the cell snap and sticker reset happen only outside those states.
            if (unloadData.state != UnloadData.State.MoveToUnloadPoint && unloadData.state != UnloadData.State.MoveBack && unloadData.state != UnloadData.State.Unloading)
            {
                UpdateCellPosition(true);
                gridElement.sticker.SetRotation(Vector2.up);
            }
            levelDisplayer.UpdateDisplay();
            // A new renderer is fetched when none exists or the level has changed; the old one's
            // facing is carried over and applied at once, so the swap shows no turn.
            if (!workerRenderer || workerRenderer.level != levelDisplayer.GetLevel())
            {
                Vector2 forward = Vector2.down;
                // 如果已创建 Renderer, 先继承旋转信息
                if (workerRenderer != null)
                {
                    forward = workerRenderer.Forward;
                    workerRenderer.SetParent(null);
                    torrevanWorld.entityController.RecycleDisplayer(workerRenderer);
                }
                workerRenderer = (WorkerRenderer)torrevanWorld.entityController.GetDisplayer(EntityType.WorkerRenderer, levelDisplayer.GetLevel());
                workerRenderer.SetParent(transform);
                workerRenderer.SetRotation(forward, true);
            }
            RotateWorkerRendererToTarget();
        }
        public void OnDragStart()
        {
            isDragging = true;
        }
        public void OnDragFinish()
        {
            isDragging = false;

            // 更新Cell坐标
            UpdateCellPosition(false);
            RotateWorkerRendererToTarget();
        }

        public bool HasMineTarget()
        {
            TargetData targetData = torrevanWorld.entityManager.GetComponentData<TargetData>(entity);
            return targetData.mineTarget != Entity.Null;
        }
        public Vector2 GetTargetForward(Vector3 worldPosition)
        {
            TargetData targetData = torrevanWorld.entityManager.GetComponentData<TargetData>(entity);
            return GetFaceToEntityForward(worldPosition, targetData.mineTarget, Vector2.down);
        }
        /// <summary>
        /// The entity parameter hides the displayer's own entity field. The result is the direction
        /// in normalized grid space from worldPosition to the target cell's center, or to its
        /// MineRange center if it has one; a null or invalid target gives defaultForward. For
        /// example, a center of (5,3) seen from (4,3) gives (1,0).
        /// </summary>
        public Vector2 GetFaceToEntityForward(Vector3 worldPosition, Entity entity, Vector2 defaultForward)
        {
            if (entity != Entity.Null)
            {
                // 根据目标坐标翻转Renderer
                CellPosData cellPosData = torrevanWorld.GetCellPosData(entity);
                if (cellPosData.IsValid)
                {
                    float2 targetCenter = cellPosData.Center;
                    if (torrevanWorld.entityManager.HasComponent<MineRangeData>(entity))
                    {
                        // 有MineRange的目标, 朝MineRange中心点
                        targetCenter = torrevanWorld.entityManager.GetComponentData<MineRangeData>(entity).GetCenter(cellPosData);
                    }
                    return (Vector2)targetCenter - torrevanWorld.grid.WorldPositionToNormalizedPosition(worldPosition);
                }
            }
            // 没有目标
            return defaultForward;
        }
        public void RotateWorkerRendererToTarget()
        {
            if (!workerRenderer)
            {
                return;
            }
            // The direction comes from GetTargetForward, so with no mine target the renderer turns
            // to face down.
            workerRenderer.SetRotation(GetTargetForward(CachedTransform.position));
        }

        public void RotateWorkerRendererToBaseField()
        {
            if (!workerRenderer)
            {
                return;
            }
            if (baseFieldEntity == Entity.Null)
            {
                baseFieldEntity = torrevanWorld.GetSingletonEntityWithEntityQuery<BaseFieldData>();
            }

            Vector2 forward = GetFaceToEntityForward(CachedTransform.position, baseFieldEntity, Vector2.down);
            workerRenderer.SetRotation(forward);
        }
        public void RotateFlagToTarget()
        {
            if (!flagDisplayer)
            {
                return;
            }
            // Measures from the flag's own position, so the arrow points from the flag to the
            // target.
            flagDisplayer.SetArrowRotation(GetTargetForward(flagDisplayer.CachedTransform.position));
        }
        public void SetTargetStickPosition(Vector2 pos)
        {
            targetStickPos = pos;
        }
        /// <summary>
        /// 更新当前Cell位置.
        /// </summary>
        /// <param name="moveImmediately">直接替换位置</param>
        public void UpdateCellPosition(bool moveImmediately)
        {
            // The cell is updated first, so GetCellStickPosition returns the new cell's position
            // and the flag receives the new cell.
            gridElement.UpdateCell(moveImmediately);
            SetTargetStickPosition(gridElement.GetCellStickPosition());
            levelDisplayer.UpdateDisplay();
            if (flagDisplayer)
            {
                flagDisplayer.SetCell(gridElement.cell);
            }
        }
    }
}
