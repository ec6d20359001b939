/*
 * Moves each worker entity through a delivery cycle: Idle, Loading, WaitForUnload,
 * MoveToUnloadPoint, Unloading, MoveBack and back to Idle. OnUpdate runs on the main thread; it
 * first empties the wait queue while the stage is InitFinish, then applies any pending targetState
 * and advances each worker's current state. SetUnloadDataState is where states change: it undoes
 * the old state's side effects (leaving the queue, stopping pathfinding) before entering the new
 * one (queueing, freeing a drop-off point, starting pathfinding, crediting gold). A wait queue in
 * a growable NativeArray decides which waiting worker claims the nearest free unload point next.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Torrevan.PathFinding;
using UnityEngine;
using Fenleno.Data;

namespace Torrevan.ECS
{
    public class UnloadSystem : TorrevanSystem
    {
        /// <summary>
        /// Filled by WithStoreEntityQueryInField in OnUpdate.
        /// </summary>
        private EntityQuery unloadQuery;
        /// <summary>
        /// Waiting workers in arrival order; only the first queueLength slots are live, and
        /// capacity doubles in QueueAdd.
        /// </summary>
        private NativeArray<Entity> waitQueue;
        private int queueLength;

        protected override void OnCreate()
        {
            base.OnCreate();
            queueLength = 0;
            // Starts with room for one entry; QueueAdd grows it as needed.
            waitQueue = new NativeArray<Entity>(1, Allocator.Persistent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Arrays replaced during growth were disposed in QueueAdd, so only the current one is
            // left to free here.
            waitQueue.Dispose();
        }

        /// <summary>
        /// Sets targetState, and only when the new state differs from the current one runs the old
        /// state's exit steps, then the new state's entry steps. Asking for the state already held
        /// therefore never re-queues, restarts movement or credits gold again.
        /// </summary>
        private void SetUnloadDataState(Entity entity, ref UnloadData unloadData, UnloadData.State state)
        {
            // Writing targetState first keeps OnUpdate from re-applying an older pending request
            // that this call replaces.
            unloadData.targetState = state;
            if (unloadData.state != state)
            {
                switch (unloadData.state)
                {
                    case UnloadData.State.WaitForUnload:
                        // The check matters because QueueRemove logs an error for an absent entity
                        // and would read index -1 on an empty queue, e.g. after
                        // PassStageClearQueue emptied it.
                        if (QueueContains(entity))
                            QueueRemove(entity);
                        break;

                    case UnloadData.State.MoveToUnloadPoint:
                    case UnloadData.State.MoveBack:
                        // Pathfinding stops whenever the worker leaves a movement state, including
                        // when a move is interrupted.
                        GetPathFindingAI(entity).SetEnabled(false);
                        break;
                }

                unloadData.state = state;
                switch (unloadData.state)
                {
                    case UnloadData.State.Idle:
                    case UnloadData.State.Loading:
                        // Releases any reserved drop-off point so another worker can claim it; the
                        // worker is at its own cell again (spawned, back from a trip or dropped).
                        FreeUnloadPoint(ref unloadData);
                        // The worker is back at its own cell, so its grid position snaps to that
                        // cell's center.
                        unloadData.curGridPos = GetComponent<CellPosData>(entity).Center;
                        break;

                    case UnloadData.State.WaitForUnload:
                        // The check keeps an entity from appearing twice in the queue.
                        if (!QueueContains(entity))
                            QueueAdd(entity);
                        // A waiting worker holds no reservation until it reaches the front and
                        // claims a point.
                        FreeUnloadPoint(ref unloadData);
                        break;

                    case UnloadData.State.MoveToUnloadPoint:
                        var curCellData = GetComponent<CellPosData>(entity);
                        // targetUnloadPoint must already be set; the WaitForUnload branch of
                        // OnUpdate reserves it just before requesting this state.
                        var targetCellData = GetComponent<CellPosData>(unloadData.targetUnloadPoint);
                        unloadData.curGridPos = curCellData.Center;
                        unloadData.lastGridPos = unloadData.curGridPos;
                        unloadData.targetGridPos = targetCellData.Center;
                        // start moving
                        var ai = GetPathFindingAI(entity);
                        ai.SetEnabled(true);
                        // The AI is placed at the worker's cell center and aimed at the drop-off
                        // point's center.
                        ai.SetPosition(unloadData.curGridPos);
                        ai.SetTarget(unloadData.targetGridPos);
                        break;

                    case UnloadData.State.Unloading:
                        var bagEntity = GetSingletonEntity<BagData>();
                        var bagData = GetComponent<BagData>(bagEntity);
                        var levelData = GetComponent<LevelData>(entity);

                        var speed = World.GetExistingSystem<BuildingProduceSystem>().GetAutoGoldSpeed();

                        // Gold is credited on entering Unloading, not when the timer ends.
                        // Example: level 2, workerUnloadGold 5, speed 3, workerUnloadFloorGold 1
                        // gives 2 * (5 * 3 + 1) = 32.
                        var addGold = levelData.level * (torrevanWorld.cfgData.constCfgData.workerUnloadGold * speed + torrevanWorld.cfgData.constCfgData.workerUnloadFloorGold);
                        bagData.gold += addGold;

                        bagData.isCurrencyDirty = true;
                        // GetComponent returned a struct copy, so the updated gold and dirty flag
                        // only take effect through this write.
                        SetComponent(bagEntity, bagData);

                        var singletonEntity = GetSingletonEntity<SingletonTag>();
                        var goldAnimDatas = GetBuffer<GoldAnimData>(singletonEntity);
                        // Queued on the SingletonTag entity's buffer with a delay of
                        // unloadDuration.
                        goldAnimDatas.Add(new GoldAnimData
                        {
                            goldCountPercentage = 0.3f,
                            delay = unloadData.unloadDuration,
                            entity = entity,
                            count = addGold,
                            isShowNum = true,
                        });

                        // Resetting the timer and emptying stock makes the next Unloading and
                        // Loading start from zero.
                        unloadData.unloadElapsed = 0;
                        unloadData.curStock = 0;
                        break;

                    case UnloadData.State.MoveBack:
                        var curCellData2 = GetComponent<CellPosData>(entity);
                        var targetCellData2 = GetComponent<CellPosData>(unloadData.targetUnloadPoint);
                        // The reverse of MoveToUnloadPoint: start at the drop-off point and head
                        // for the worker's own cell.
                        unloadData.curGridPos = targetCellData2.Center;
                        unloadData.lastGridPos = unloadData.curGridPos;
                        unloadData.targetGridPos = curCellData2.Center;

                        // start moving
                        var ai2 = GetPathFindingAI(entity);
                        ai2.SetEnabled(true);
                        ai2.SetPosition(unloadData.curGridPos);
                        ai2.SetTarget(unloadData.targetGridPos);

                        // Freed only after the point's cell was read above, because
                        // FreeUnloadPoint clears targetUnloadPoint.
                        FreeUnloadPoint(ref unloadData);
                        break;
                }
            }
        }

        private void QueueAdd(Entity entity)
        {
            // When full, capacity doubles (1, 2, 4, ...), the live entries are copied over and the
            // old array is disposed.
            if (queueLength >= waitQueue.Length)
            {
                var originQueue = waitQueue;
                waitQueue = new NativeArray<Entity>(queueLength * 2, Allocator.Persistent);
                for (int i = 0; i < queueLength; i++)
                {
                    waitQueue[i] = originQueue[i];
                }
                originQueue.Dispose();
            }
            waitQueue[queueLength] = entity;
            queueLength += 1;
        }

        /// <summary>
        /// 遍历判断等待队列是否包含该实体,最好使用散列表进行优化
        /// </summary>
        private bool QueueContains(Entity entity)
        {
            // Slots at or beyond queueLength are not checked, so cleared Entity.Null slots never
            // match.
            for (int i = 0; i < queueLength; i++)
            {
                if (waitQueue[i] == entity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 删除等待队列中的指定实体,且要保持有序性,最后需要缩小队列长度,可考虑散列表优化
        /// </summary>
        private void QueueRemove(Entity entity)
        {
            // 实体不在队尾时进行整理
            if (waitQueue[queueLength - 1] != entity)
            {
                // When the entity is not last, the search runs backward from the second-to-last
                // slot; on a hit, later entries shift left one place, keeping arrival order.
                // Example: [A, B, C] removing B gives [A, C, C], and the duplicated last slot is
                // cleared below to leave [A, C] with length 2.
                var isFind = false;
                for (var i = queueLength - 2; i >= 0; i--)
                {
                    if (waitQueue[i] == entity)
                    {
                        for (var j = i; j < queueLength - 1; j++)
                        {
                            waitQueue[j] = waitQueue[j + 1];
                        }
                        isFind = true;
                        break;
                    }
                }

                if (!isFind)
                {
                    // An entity that is not found leaves the queue unchanged.
                    Debug.LogError("QueueRemove fail, cannot find entity:" + entity);
                    return;
                }
            }

            // Clears the now-unused tail slot and shrinks the live count by one.
            waitQueue[queueLength - 1] = Entity.Null;
            queueLength -= 1;
        }

        private PathFindingEntity GetPathFindingEntity(Entity entity) => torrevanWorld.entityController.GetPathFindingEntity(entity);

        /// <summary>
        /// The cast throws InvalidCastException if the entity's pathfinding object is not a
        /// PathFindingAI.
        /// </summary>
        private PathFindingAI GetPathFindingAI(Entity entity) => (PathFindingAI)GetPathFindingEntity(entity);

        /// <summary>
        /// Clears both the point's unloadingEntity and the worker's link to it; with no reservation
        /// it does nothing, so repeated calls are harmless.
        /// </summary>
        private void FreeUnloadPoint(ref UnloadData unloadData)
        {
            if (unloadData.targetUnloadPoint != Entity.Null)
            {
                var unloadPointData = GetComponent<UnloadPointData>(unloadData.targetUnloadPoint);
                unloadPointData.unloadingEntity = Entity.Null;
                SetComponent(unloadData.targetUnloadPoint, unloadPointData);
                unloadData.targetUnloadPoint = Entity.Null;
            }
        }

        /// <summary>
        /// While the stage is in InitFinish, every frame empties the queue and resets its length to
        /// zero, without changing any worker's state.
        /// </summary>
        private void PassStageClearQueue()
        {
            var stageData = GetSingleton<StageData>();
            if (stageData.State != StageData.StageState.InitFinish)
                return;

            for (int i = 0; i < queueLength; i++)
            {
                waitQueue[i] = Entity.Null;
            }

            queueLength = 0;
        }

        protected override void OnUpdate()
        {
            var deltaTime = Time.DeltaTime;
            // Runs before the ForEach, so this frame's queue scans already see the cleared queue.
            PassStageClearQueue();

            // Run without Burst on the main thread, because the lambda calls managed pathfinding
            // objects and changes this system's queue fields.
            Entities
                .WithStoreEntityQueryInField(ref unloadQuery)
                .WithoutBurst()
                .ForEach((
                    Entity entity,
                    ref UnloadData unloadData,
                    in TargetData targetData,
                    in MergeData mergeData) =>
                {
                    // SetUnloadDataState keeps state and targetState equal, so a difference here
                    // means targetState was written elsewhere; it is applied before the state
                    // logic.
                    if (unloadData.targetState != unloadData.state)
                    {
                        SetUnloadDataState(entity, ref unloadData, unloadData.targetState);
                    }

                    switch (unloadData.state)
                    {
                        case UnloadData.State.Idle:
                            if (targetData.mineTarget != Entity.Null)
                            {
                                SetUnloadDataState(entity, ref unloadData, UnloadData.State.Loading);
                            }
                            break;

                        case UnloadData.State.Loading:
                            if (targetData.mineTarget != Entity.Null)
                            {
                                if (!unloadData.IsStockFull)
                                {
                                    // Stock grows by stockSpeed per second and is clamped at
                                    // maxStock. Example: stockSpeed 2 over a 0.5 s frame adds 1.
                                    unloadData.curStock += deltaTime * unloadData.stockSpeed;
                                    if (unloadData.curStock >= unloadData.maxStock)
                                        unloadData.curStock = unloadData.maxStock;
                                }
                                // A full worker stays in Loading until its MergeData allows a
                                // state change.
                                if (unloadData.IsStockFull && mergeData.IsUnloadStateChangeable)
                                {
                                    SetUnloadDataState(entity, ref unloadData, UnloadData.State.WaitForUnload);
                                }
                            }
                            else
                            {
                                // Losing the mine target returns the worker to Idle, whose entry
                                // frees any point and resets its cell position; the stock is kept.
                                SetUnloadDataState(entity, ref unloadData, UnloadData.State.Idle);
                            }
                            break;

                        case UnloadData.State.WaitForUnload:
                            if (mergeData.IsUnloadStateChangeable)
                            {
                                // Scans from the queue head: this worker may claim a point only if
                                // no entry ahead of it is currently changeable. Entries that
                                // cannot change are skipped over. Example: for queue [A, B, C]
                                // with A blocked and B changeable, C waits and B goes first. A
                                // worker missing from the queue never finds itself and keeps
                                // waiting.
                                bool isNextInQueue = false;
                                for (int i = 0; i < queueLength; i++)
                                {
                                    var waitingEntity = waitQueue[i];
                                    if (waitingEntity == entity)
                                    {
                                        isNextInQueue = true;
                                        break;
                                    }

                                    if (GetComponent<MergeData>(waitingEntity).IsUnloadStateChangeable)
                                        break;
                                }

                                if (!isNextInQueue)
                                    break;

                                var cellData = GetComponent<CellPosData>(entity);

                                // 查找最近的空闲卸载点
                                var entityQuery =
                                GetEntityQuery(ComponentType.ReadOnly<UnloadPointData>());
                                var unloadPoints = entityQuery.ToEntityArray(Allocator.Temp);
                                var minDistance = float.MaxValue;
                                var targetPoint = Entity.Null;

                                // Picks the nearest point that is not busy by squared distance,
                                // which ranks points the same as true distance; on a tie the first
                                // point found is kept.
                                foreach (var point in unloadPoints)
                                {
                                    if (GetComponent<UnloadPointData>(point).IsBusy) continue;

                                    var pointCell = GetComponent<CellPosData>(point);
                                    var dis = math.distancesq(
                                        cellData.Center,
                                        pointCell.Center);

                                    if (dis < minDistance)
                                    {
                                        minDistance = dis;
                                        targetPoint = point;
                                    }
                                }

                                // 空闲点存在
                                if (targetPoint != Entity.Null)
                                {
                                    // The point records this worker before the transition, so
                                    // MoveToUnloadPoint can read its cell and later scans see it
                                    // taken. With no free point, the worker stays queued and
                                    // retries next frame.
                                    var point = GetComponent<UnloadPointData>(targetPoint);
                                    point.unloadingEntity = entity;
                                    unloadData.targetUnloadPoint = targetPoint;
                                    SetComponent(targetPoint, point);

                                    SetUnloadDataState(entity, ref unloadData, UnloadData.State.MoveToUnloadPoint);
                                }
                            }
                            break;

                        case UnloadData.State.MoveToUnloadPoint:
                        case UnloadData.State.MoveBack:
                            {
                                var ai = GetPathFindingAI(entity);
                                // Movement pauses while MergeData forbids state changes and
                                // resumes once it allows them.
                                if (ai.IsEnabled != mergeData.IsUnloadStateChangeable)
                                {
                                    ai.SetEnabled(mergeData.IsUnloadStateChangeable);
                                }

                                if (ai.IsEnabled)
                                {
                                    // lastGridPos keeps the previous frame's position; the new one
                                    // comes from the transform's x and y.
                                    unloadData.lastGridPos = unloadData.curGridPos;
                                    var pos = ai.CachedTransform.position;
                                    unloadData.curGridPos = new float2(pos.x, pos.y);
                                    if (ai.ReachedDestination)
                                    {
                                        // On arrival the position snaps to the exact target; an
                                        // outbound trip starts Unloading, a return trip ends in
                                        // Idle.
                                        unloadData.curGridPos = unloadData.targetGridPos;
                                        SetUnloadDataState(entity, ref unloadData,
                                                unloadData.state == UnloadData.State.MoveToUnloadPoint
                                                    ? UnloadData.State.Unloading
                                                    : UnloadData.State.Idle
                                            );
                                    }
                                }
                            }
                            break;

                        case UnloadData.State.Unloading:
                            unloadData.unloadElapsed += deltaTime;
                            // After unloadDuration the worker waits, with the timer still running,
                            // until MergeData allows the switch to MoveBack.
                            if (unloadData.unloadElapsed >= unloadData.unloadDuration)
                            {
                                if (mergeData.IsUnloadStateChangeable)
                                {
                                    SetUnloadDataState(entity, ref unloadData, UnloadData.State.MoveBack);
                                }
                            }
                            break;

                        default:

                            // Any state value without a case here throws and aborts this update.
                            throw new ArgumentOutOfRangeException();
                    }

                }).Run();
        }
    }
}
