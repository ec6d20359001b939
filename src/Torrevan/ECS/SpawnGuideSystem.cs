/*
 * Keeps a per-stage list of tutorial guides in a SpawnGuideData buffer on the singleton entity and
 * moves them through their states. CreateGuide appends each guide type once as Idle. OnUpdate
 * promotes Idle guides to ReadyToOpen one at a time. SetGuideFinished marks a guide Triggered, and
 * GetGuideFinished reads that state as done. OnUpdate also creates the worker-synthesis guide when
 * two workers share a level, and finishes the create-worker guide once a worker has been spawned.
 */
using Unity.Entities;
using Unity.Collections;
using Torrevan.Data.Enum;
using Unity.Transforms;
using UnityEngine;
using Torrevan.DataReport;

namespace Torrevan.ECS
{
    public class SpawnGuideSystem : TorrevanSystem
    {
        /// <summary>
        /// Matches every entity carrying WorkerData; it supplies the worker count and the list for
        /// the same-level pair scan.
        /// </summary>
        EntityQuery entityWorkerQuery;
        NativeArray<Entity> workerEntities;

        protected override void OnCreate()
        {
            entityWorkerQuery = GetEntityQuery(typeof(WorkerData));
            base.OnCreate();
        }

        protected override void OnUpdate()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();

            StageData stageData = GetComponent<StageData>(singletonEntity);
            // While the stage is not interactive, no part of the guide flow runs, including
            // finishing guides and readying the next one.
            if(!stageData.IsInteractive)
            {
                return;
            }

            DynamicBuffer<SpawnGuideData> spawnGuideDatas = EntityManager.GetBuffer<SpawnGuideData>(singletonEntity);
            int workerCount = entityWorkerQuery.CalculateEntityCount();
            // Looks for any two workers at the same level. For levels [2,1,2], i=0 matches j=2, so
            // the guide points at the third worker. CreateGuide ignores a type already in the
            // buffer, so later matches add nothing.
            if(!GetGuideFinished(GuideType.WorkerSynthesisGuide) && workerCount>=2)
            {
                workerEntities = entityWorkerQuery.ToEntityArray(Allocator.Temp);
                for (int i = 0; i < workerEntities.Length-1; i++)
                {
                    var levelDataI = GetComponent<LevelData>(workerEntities[i]);
                    for (int j = i+1; j < workerEntities.Length; j++)
                    {
                        var levelDataJ = GetComponent<LevelData>(workerEntities[j]);
                        if (levelDataI.level == levelDataJ.level)
                        {
                            CreateGuide(GuideType.WorkerSynthesisGuide,false, workerEntities[j]);
                            break;
                        }
                    }
                }
            }
            // A nonzero spawnedWorkerCount finishes the create-worker guide; SetGuideFinished does
            // nothing if that guide was never added.
            if (GetSingleton<BaseFieldData>().spawnedWorkerCount != 0)
            {
                SetGuideFinished(GuideType.CreateWorkerGuide);
            }

            if (spawnGuideDatas.Length > 0)
            {
                // Promotion stops on any stage id above 0 or once all stages are passed, which
                // with a non-empty buffer returns on the first pass. It also stops while any entry
                // is Opened, so no new guide is readied while one is open.
                for (int i = 0; i < spawnGuideDatas.Length; i++)
                {
                    if (stageData.id > 0 || stageData.isAllStagePassed)
                    {
                        return;
                    }
                    if (spawnGuideDatas[i].state == SpawnGuideData.State.Opened)
                    {
                        return;
                    }
                }
                // Only the first Idle entry in buffer order is readied, which is creation order
                // for entries appended by CreateGuide.
                for (int i = 0; i < spawnGuideDatas.Length; i++)
                {
                    var spawnGuideData = spawnGuideDatas[i];
                    if (spawnGuideData.state == SpawnGuideData.State.Idle)
                    {
                        spawnGuideData.state = SpawnGuideData.State.ReadyToOpen;
                        // The entry is a struct copy, so it must be written back for the state
                        // change to take effect.
                        spawnGuideDatas[i] = spawnGuideData;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends an Idle guide unless that type is already Triggered or already present in any
        /// state, so each type appears at most once. uiPosition is stored as arrowPosition, and
        /// entity and isUIPosition are stored as given.
        /// </summary>
        public void CreateGuide(GuideType guideType, bool isUIPosition = false, Entity entity = default, Vector3 uiPosition = default)
        {
            if (GetGuideFinished(guideType))
            {
                return;
            }

            DynamicBuffer<SpawnGuideData> buffer = EntityManager.GetBuffer<SpawnGuideData>(torrevanWorld.singletonEntity);
            if (buffer.Length != 0)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].guideType == guideType)
                    {
                        return;
                    }
                }
            }

            buffer.Add(new SpawnGuideData()
            {
                guideType = guideType,
                arrowPosition = uiPosition,
                state = SpawnGuideData.State.Idle,
                isUIPosition = isUIPosition,
                entity = entity
            });
        }

        /// <summary>
        /// Sets the first entry of this type to Triggered and reports the guide end once. Repeat
        /// calls return at the GetGuideFinished check, and a type absent from the buffer is left
        /// alone with nothing reported.
        /// </summary>
        public void SetGuideFinished(GuideType guideType)
        {
            if (GetGuideFinished(guideType))
            {
                return;
            }

            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            var buffer = EntityManager.GetBuffer<SpawnGuideData>(singletonEntity);
            for (int i = 0; i < buffer.Length; i++)
            {
                var data = buffer[i];
                if (data.guideType == guideType)
                {
                    data.state = SpawnGuideData.State.Triggered;
                    buffer[i] = data;
                    ReportMgr.ReportGuideEnd(guideType);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first entry of the type is checked, and a type never created counts as not
        /// finished.
        /// </summary>
        public bool GetGuideFinished(GuideType guideType)
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            var buffer = EntityManager.GetBuffer<SpawnGuideData>(singletonEntity);
            for (int i = 0; i < buffer.Length; i++)
            {
                var data = buffer[i];
                if (data.guideType == guideType)
                {
                    return data.state == SpawnGuideData.State.Triggered;
                }
            }
            return false;
        }
    }
}
