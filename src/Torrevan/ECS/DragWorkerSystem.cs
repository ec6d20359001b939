/*
 * Handles a worker being dragged, using the DragEntityData singleton only while its state is not
 * Idle and the dragged entity is a Worker. During Dragging and Dropping it retargets the hover to
 * the nearest same-level worker whose UnloadData state is neither Idle nor WaitForUnload. PickUp
 * detaches the worker from its cell, target, unload and timer state and moves the drag to
 * Dragging. Dragging keeps droppableCellPos current. Dropping either pairs the worker with the
 * hovered same-level worker for a merge, or places it on a droppable cell, possibly assigning a
 * mine target or opening a reward there. lastHoverPos and droppableCellPos carry results between
 * frames of one drag.
 */
namespace Torrevan.ECS
{
    using Data.Enum;
    using Display;
    using Unity.Collections;
    using Unity.Entities;
    using Unity.Mathematics;
    using UnityEngine;

    [UpdateAfter(typeof(DragEntitySystem))]
    public class DragWorkerSystem : TorrevanSystem
    {
        /// <summary>
        /// Unit offsets as (col, row), indexed by the DIR_ constants; up is +1 row, so row numbers
        /// grow upward.
        /// </summary>
        readonly int2[]              DIRECTIONS = new int2[] {new int2 {x = 0, y = 1}, new int2 {x = 1, y = 0}, new int2 {x = 0, y = -1}, new int2 {x = -1, y = 0}};
        const        int  DIR_UP    = 0;
        const        int  DIR_RIGHT = 1;
        const        int  DIR_DOWN  = 2;
        const        int  DIR_LEFT  = 3;

        /// <summary>
        /// Cell entity types accepted as drop cells: empty cells (EntityType.Null) and rewards;
        /// shared by both nearest-cell searches.
        /// </summary>
        NativeArray<EntityType> nearestCellFilters;
        float2                  lastHoverPos;
        int2                    droppableCellPos;

        protected override void OnCreate()
        {
            base.OnCreate();

            // Persistent allocation keeps the array alive across frames; it is released in
            // OnDestroy.
            nearestCellFilters    = new NativeArray<EntityType>(2, Allocator.Persistent);
            nearestCellFilters[0] = EntityType.Null;
            nearestCellFilters[1] = EntityType.Reward;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            nearestCellFilters.Dispose();
        }

        protected override void OnUpdate()
        {
            this.GetSingleton<DragEntityData>(out var singletonEntity, out var dragEntityData);

            // Nothing happens for an Idle drag or when the dragged entity is not a worker.
            if (dragEntityData.state != DragEntityData.State.Idle && GetEntityType(dragEntityData.draggingEntity) == EntityType.Worker)
            {
                var draggingLevelData = GetComponent<LevelData>(dragEntityData.draggingEntity);
                var draggingMergeData = GetComponent<MergeData>(dragEntityData.draggingEntity);

                EntityQuery     workerEntityQuery;
                NativeArray<Entity> workerEntities;

                {
                    // Matches every worker with MergeData, LevelData and UnloadData; the array
                    // feeds the hover, reset and merge loops below.
                    workerEntityQuery = GetEntityQuery(typeof(MergeData), ComponentType.ReadOnly<WorkerData>(),
                                                           ComponentType.ReadOnly<LevelData>(), ComponentType.ReadOnly<UnloadData>());
                    workerEntities = workerEntityQuery.ToEntityArray(Allocator.Temp);
                }

                if (dragEntityData.state == DragEntityData.State.Dragging || dragEntityData.state == DragEntityData.State.Dropping)
                {
                    Entity hoverEntity = Entity.Null;
                    // The current hover stays a candidate only if it is a worker of the dragged
                    // worker's level; its distance to the pointer, measured to its cell center, is
                    // the bar other workers must beat.
                    var    canHover    = GetEntityType(dragEntityData.hoverEntity) == EntityType.Worker && GetComponent<LevelData>(dragEntityData.hoverEntity).level == draggingLevelData.level;
                    var    minHoverDistance = canHover ? math.distance(dragEntityData.hoverPos, GetComponent<CellPosData>(dragEntityData.hoverEntity).Center) : float.MaxValue;
                    for (var i = 0; i < workerEntities.Length; i++)
                    {
                        var entity = workerEntities[i];
                        if (entity == dragEntityData.draggingEntity || entity == dragEntityData.hoverEntity || GetComponent<LevelData>(entity).level != draggingLevelData.level)
                            continue;
                        var unloadData = GetComponent<UnloadData>(entity);
                        // Workers whose UnloadData is Idle or WaitForUnload are not used as hover
                        // targets.
                        if (unloadData.state == UnloadData.State.Idle || unloadData.state == UnloadData.State.WaitForUnload) continue;
                        var distance = math.distance(unloadData.curGridPos, dragEntityData.hoverPos);
                        // Without a valid current hover, a worker must be within 1 unit of
                        // hoverPos; with one, any strictly closer worker replaces it.
                        if (!canHover && distance > 1f) continue;
                        if (distance < minHoverDistance)
                        {
                            minHoverDistance = distance;
                            hoverEntity = entity;
                        }
                    }

                    // hoverEntity starts as Entity.Null, so the singleton changes only when a
                    // better worker was found; the local dragEntityData also carries the new hover
                    // into the switch, where IsMergeable compares against it.
                    if (hoverEntity != Entity.Null)
                    {
                        dragEntityData.hoverEntity = hoverEntity;
                        SetComponent(singletonEntity, dragEntityData);
                    }
                }


                switch (dragEntityData.state)
                {
                    case DragEntityData.State.PickUp:
                        // PickUp puts the dragged worker into Drag and sets every other same-level
                        // worker to Wait with no merge target.
                        draggingMergeData.state       = MergeData.State.Drag;
                        draggingMergeData.mergeTarget = Entity.Null;
                        SetComponent(dragEntityData.draggingEntity, draggingMergeData);
                        for (var i = 0; i < workerEntities.Length; i++)
                        {
                            var entity = workerEntities[i];
                            if (entity == dragEntityData.draggingEntity || GetComponent<LevelData>(entity).level != draggingLevelData.level)
                                continue;
                            var mergeData = GetComponent<MergeData>(entity);
                            mergeData.state       = MergeData.State.Wait;
                            mergeData.mergeTarget = Entity.Null;
                            SetComponent(workerEntities[i], mergeData);
                        }

                        // Frees the cell the worker occupied so it can be offered as a drop cell,
                        // then clears its target, sets its unload targetState to Idle and stops
                        // its timer.
                        SetCellDataEntity(dragEntityData.draggingEntityOccupyCellPos, Entity.Null);
                        var targetData = GetComponent<TargetData>(dragEntityData.draggingEntity);
                        targetData.Reset();
                        SetComponent(dragEntityData.draggingEntity, targetData);

                        var draggingUnloadData = GetComponent<UnloadData>(dragEntityData.draggingEntity);
                        draggingUnloadData.targetState = UnloadData.State.Idle;
                        SetComponent(dragEntityData.draggingEntity, draggingUnloadData);

                        var timerData = GetComponent<TimerData>(dragEntityData.draggingEntity);
                        timerData.Disable();
                        SetComponent(dragEntityData.draggingEntity, timerData);

                        // Advancing to Dragging means this case does not run again for the same
                        // drag.
                        dragEntityData.state = DragEntityData.State.Dragging;
                        SetComponent(singletonEntity, dragEntityData);
                        // nameof keeps the message name tied to the IPickUpable.OnDragStart
                        // member.
                        torrevanWorld.entityController.GetDisplayer(dragEntityData.draggingEntity).SendMessage(nameof(IPickUpable.OnDragStart));

                        // Seeds the caches from the drag data, so the Dragging case searches again
                        // only after the pointer moves.
                        lastHoverPos     = dragEntityData.hoverPos;
                        droppableCellPos = dragEntityData.droppableCellPos;

                        break;

                    case DragEntityData.State.Dragging:
                    {
                        // The drop-cell search runs only when hoverPos changed since the last
                        // search; Equals compares floats exactly, so any movement triggers it.
                        if (!lastHoverPos.Equals(dragEntityData.hoverPos))
                        {
                            lastHoverPos     = dragEntityData.hoverPos;
                            droppableCellPos = GetDroppableCellData(dragEntityData.hoverCellPos, dragEntityData.hoverPos, dragEntityData.hoverEntity, dragEntityData.draggingEntity,
                                                                    out var _).Position;
                        }

                        // Written every frame, so DragEntityData always exposes the cached result
                        // even when no search ran.
                        dragEntityData.droppableCellPos = droppableCellPos;
                        SetComponent(singletonEntity, dragEntityData);
                    }
                        break;

                    case DragEntityData.State.Dropping:
                        var isMergeable = false;
                        // Only the current hover entity can pass IsMergeable, so at most one
                        // worker becomes MergeTo; all other same-level workers return to Idle,
                        // replacing the Wait set at PickUp.
                        for (var i = 0; i < workerEntities.Length; i++)
                        {
                            var entity = workerEntities[i];
                            if (entity == dragEntityData.draggingEntity || GetComponent<LevelData>(entity).level != draggingLevelData.level) continue;
                            var isWorkerMergeable = IsMergeable(dragEntityData, entity);
                            var mergeData = GetComponent<MergeData>(entity);
                            if (isWorkerMergeable)
                            {
                                isMergeable = true;
                                draggingMergeData.state       = MergeData.State.MergeFrom;
                                draggingMergeData.mergeTarget = entity;
                                mergeData.state       = MergeData.State.MergeTo;
                                mergeData.mergeTarget = dragEntityData.draggingEntity;
                                
                                // Forming a merge pair completes the worker synthesis guide.
                                World.GetExistingSystem<SpawnGuideSystem>().SetGuideFinished(GuideType.WorkerSynthesisGuide);
                            }
                            else
                            {
                                mergeData.state       = MergeData.State.Idle;
                                mergeData.mergeTarget = Entity.Null;
                            }

                            SetComponent(workerEntities[i], mergeData);
                        }

                        // With no merge partner, the worker is placed on the cell chosen by
                        // GetDroppableCellData.
                        if (!isMergeable)
                        {
                            draggingMergeData.state       = MergeData.State.Idle;
                            draggingMergeData.mergeTarget = Entity.Null;
                            var droppableCellData = GetDroppableCellData(dragEntityData.hoverCellPos, dragEntityData.hoverPos, dragEntityData.hoverEntity, dragEntityData.draggingEntity,
                                                                         out var isMineable);
                            // The hovered entity becomes both manual and mine target when it was
                            // judged mineable and the returned cell is valid.
                            if (isMineable && droppableCellData.IsValid)
                            {
                                var workerTargetData = GetComponent<TargetData>(dragEntityData.draggingEntity);
                                workerTargetData.manualTarget = dragEntityData.hoverEntity;
                                workerTargetData.mineTarget   = dragEntityData.hoverEntity;
                                SetComponent(dragEntityData.draggingEntity, workerTargetData);
                            }

                            var type = GetEntityType(droppableCellData.entity);
                            // Dropping onto a reward opens it; the reward's own cell is cleared
                            // only if it still points at that reward.
                            if (type == EntityType.Reward)
                            {
                                var rewardData = GetComponent<RewardData>(droppableCellData.entity);
                                rewardData.state = RewardData.State.Open;
                                SetComponent(droppableCellData.entity, rewardData);

                                var occupiedCellData = GetCellData(droppableCellData.entity);
                                if (occupiedCellData.entity == droppableCellData.entity)
                                {
                                    SetCellDataEntity(occupiedCellData, Entity.Null);
                                }
                            }

                            // Places the dragged worker on the chosen cell, then notifies its
                            // displayer with OnDragFinish.
                            SetCellData(dragEntityData.draggingEntity, droppableCellData, true);
                            torrevanWorld.entityController.GetDisplayer(dragEntityData.draggingEntity).SendMessage(nameof(IPickUpable.OnDragFinish));
                        }

                        // The dragged worker's merge state is written in both branches: MergeFrom
                        // with a target, or Idle. The drag data is then reset and stored, which
                        // ends the drag.
                        SetComponent(dragEntityData.draggingEntity, draggingMergeData);
                        dragEntityData.Reset();
                        SetComponent(singletonEntity, dragEntityData);
                        break;
                }
            }
        }

        /// <summary>
        /// A worker is a merge partner only during an active drag and only if it is the current
        /// hover. Even then it is rejected when all three hold: UnloadData reports it outside a
        /// mining cell, its rounded grid position differs from its cell center, and it is more than
        /// 1 unit from hoverPos. Example: curGridPos (2.4, 3) rounds to (2, 3); if the cell center
        /// is (2, 3), it stays mergeable at any distance.
        /// </summary>
        public bool IsMergeable(DragEntityData dragEntityData, Entity otherEntity)
        {
            if (dragEntityData.state == DragEntityData.State.Idle)
                return false;
            var mergeable = true;
            if (otherEntity != dragEntityData.hoverEntity)
            {
                mergeable = false;
            }
            else
            {
                var unloadData = GetComponent<UnloadData>(otherEntity);
                var cellPosData = GetComponent<CellPosData>(otherEntity);
                var roundGridPos = math.round(unloadData.curGridPos);
                if (unloadData.IsNotInMiningCell && !roundGridPos.Equals(cellPosData.Center) && math.distance(unloadData.curGridPos, dragEntityData.hoverPos) > 1f)
                    mergeable = false;
            }

            return mergeable;
        }

        /// <summary>
        /// Chooses the cell for a dropped worker and reports through isMineable whether the hovered
        /// entity can be mined. The hover checks apply only inside the grid, at or below the
        /// stage's top row, and with a hover entity. A living hover (health above 0) that its
        /// MineRangeData, if present, allows mining from the hovered cell yields the nearest free
        /// cell around it. A mergeable same-level worker yields its own cell. Otherwise, or when no
        /// attack cell is found, the nearest Null or Reward cell to hoverPos within the row limit
        /// is returned.
        /// </summary>
        CellData GetDroppableCellData(int2 hoverCellPos, float2 hoverPos, Entity hoverEntity, Entity draggingEntity, out bool isMineable)
        {
            isMineable = false;
            Entity     singletonEntity = GetSingletonEntity<SingletonTag>();
            GridData     gridData      = GetSingleton<GridData>();
            var stageData       = GetComponent<StageData>(singletonEntity);
            if (gridData.IsInGrid(hoverCellPos) && math.floor(hoverCellPos.y) <= stageData.currentStageRowTop && hoverEntity != Entity.Null)
            {
                if (HasComponent<HealthData>(hoverEntity) && GetComponent<HealthData>(hoverEntity).currentHealth > 0)
                {
                    isMineable = true;
                    // Entities without MineRangeData skip this check and stay mineable.
                    if (HasComponent<MineRangeData>(hoverEntity))
                    {
                        var mineRangeData = GetComponent<MineRangeData>(hoverEntity);
                        var cellData      = GetCellData(hoverCellPos);
                        var cellPosData   = GetComponent<CellPosData>(hoverEntity);
                        if (!mineRangeData.IsMineable(cellData, cellPosData))
                            isMineable = false;
                    }

                    if (isMineable)
                    {
                        // Uses the same Null/Reward filter, so a neighbouring cell that holds a
                        // reward also qualifies.
                        var emptyAttackCellData = GetNearestEmptyAttackCellData(hoverEntity, hoverPos, nearestCellFilters, stageData.currentStageRowTop);
                        if (emptyAttackCellData.IsValid)
                            return emptyAttackCellData;
                    }
                }
                else if (HasComponent<WorkerData>(hoverEntity)
                         && HasComponent<LevelData>(hoverEntity)
                         && GetComponent<LevelData>(hoverEntity).level == GetComponent<LevelData>(draggingEntity).level
                         && IsMergeable(GetComponent<DragEntityData>(singletonEntity), hoverEntity))
                {
                    return GetCellData(hoverCellPos);
                }
            }

            return GetNearestCellData(hoverPos, nearestCellFilters, stageData.currentStageRowTop);
        }

        /// <summary>
        /// Searches the cells bordering a target's footprint, which spans columns col to
        /// col+width-1 and rows row down to row-height+1. Each edge cell checks only its outward
        /// neighbour, so corner cells get two checks and diagonals none. Example: width 2, height 1
        /// at col 3, row 5 checks (3,6), (4,6), (3,4), (4,4), (2,5) and (5,5). Returns {row -1, col
        /// -1} when no cell qualifies.
        /// </summary>
        public CellData GetNearestEmptyAttackCellData(Entity targetEntity, float2 position, NativeArray<EntityType> includeEntityTypes, int rowLimit)
        {
            var cellPosData = GetComponent<CellPosData>(targetEntity);

            var nearestDistance = float.MaxValue;
            var nearestCellData = new CellData {row = -1, col = -1};
            for (var h = 0; h < cellPosData.height; h++)
            for (var w = 0; w < cellPosData.width; w++)
            {
                var cellPositions = new int2(cellPosData.col + w, cellPosData.row - h);
                // Checks run up, down, left, right for each cell; because the comparison is
                // strict, ties keep the first cell found.
                if (h == 0)
                    CheckNearestEmptyCell(position, cellPositions + DIRECTIONS[DIR_UP], ref nearestDistance, ref nearestCellData, includeEntityTypes, rowLimit);
                if (h == cellPosData.height - 1)
                    CheckNearestEmptyCell(position, cellPositions + DIRECTIONS[DIR_DOWN], ref nearestDistance, ref nearestCellData, includeEntityTypes, rowLimit);
                if (w == 0)
                    CheckNearestEmptyCell(position, cellPositions + DIRECTIONS[DIR_LEFT], ref nearestDistance, ref nearestCellData, includeEntityTypes, rowLimit);
                if (w == cellPosData.width - 1)
                    CheckNearestEmptyCell(position, cellPositions + DIRECTIONS[DIR_RIGHT], ref nearestDistance, ref nearestCellData, includeEntityTypes, rowLimit);
            }

            return nearestCellData;
        }

        /// <summary>
        /// Updates distance and cellData by ref when the cell is at or below rowLimit, holds an
        /// included entity type and is strictly closer. distance holds a squared value, which is
        /// why GetNearestEmptyAttackCellData starts it at float.MaxValue.
        /// </summary>
        void CheckNearestEmptyCell(float2 position, int2 cellPositions, ref float distance, ref CellData cellData, NativeArray<EntityType> includeEntityTypes, int rowLimit)
        {
            var checkingCellData = GetCellData(cellPositions);
            if (checkingCellData.row <= rowLimit)
            {
                var entityType     = GetEntityType(checkingCellData.entity);
                var isIncludeEntityType = false;
                foreach (var includeEntityType in includeEntityTypes)
                {
                    if (includeEntityType == entityType)
                    {
                        isIncludeEntityType = true;
                        break;
                    }
                }

                if (isIncludeEntityType)
                {
                    // Squared distance avoids a square root and orders cells the same way as the
                    // real distance.
                    var checkingDistance = math.distancesq(position, checkingCellData.Position);
                    if (checkingDistance < distance)
                    {
                        distance     = checkingDistance;
                        cellData = checkingCellData;
                    }
                }
            }
        }
    }
}
