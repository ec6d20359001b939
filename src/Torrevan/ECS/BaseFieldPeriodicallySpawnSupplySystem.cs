/*
 * Grants worker supplies on a timer. Each update it reads the spawn-worker slot of every base
 * field's MultiTimerData buffer, turns each completed timer period into a worker supply, and
 * queues that supply on the StageData singleton's SpawnSupplyData buffer. Supplies beyond the free
 * worker slots are held on the field, up to a cap, and counted again on later updates. The field's
 * held count, spawned count and timer progress are saved as JSON, and they are reapplied only
 * after stage initialisation finishes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrevan.Data;
using Torrevan.Data.Enum;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Torrevan.ECS {
    [UpdateAfter(typeof(CheckWorkerSlotSystem))]
    [UpdateBefore(typeof(SpawnSupplySystem))]
    [UpdateAfter(typeof(BuffSystem))]
    public class BaseFieldPeriodicallySpawnSupplySystem : SerializeEntitySystemBase, IStageInitStateListener {
        /// <summary>
        /// Matches entities that have both BaseFieldData and MultiTimerData, and is exposed to the
        /// base class through EntityQuery for serialization.
        /// </summary>
        private EntityQuery entityQuery;
        /// <summary>
        /// Holds the last deserialized base field JSON until OnInitStageDidFinish applies it, and
        /// stays null when nothing was loaded.
        /// </summary>
        private JObject storageData;

        private static int TimerIndex => BaseFieldData.SPAWN_WORKER_TIMER_DATA_INDEX;

        protected override void OnCreate() {
            base.OnCreate();
            entityQuery = EntityManager.CreateEntityQuery(typeof(BaseFieldData), typeof(MultiTimerData));
        }

        protected override void OnUpdate() {
            var singleton = GetSingletonEntity<StageData>();
            var stageData = EntityManager.GetComponentData<StageData>(singleton);
            int timerIndex = TimerIndex;
            Entities.ForEach((ref BaseFieldData baseFieldData, ref DynamicBuffer<MultiTimerData> timerDataBuffer) => {
                // Fields whose timer buffer has no spawn-worker slot are skipped.
                if (timerIndex >= timerDataBuffer.Length)
                    return;

                UpdateSpawnWorkerDuration(timerDataBuffer, timerIndex);
                var timeData = timerDataBuffer[timerIndex];
                int workerSupplyCount = baseFieldData.curHoldSpawnWorkerSupplyCount;
                // All TimeUpCount periods are credited at once. The timer is then restarted and
                // its modified copy is stored back in the buffer.
                if (timeData.state == TimerState.TimeUp) {
                    workerSupplyCount += timeData.TimeUpCount;
                    timeData.Reclock();
                    timerDataBuffer[timerIndex] = timeData;
                }

                // With 5 due supplies and 2 free slots, 2 are spawned and min(3, maxHold) are
                // held, and anything over the cap is dropped. When everything fits, the held count
                // resets to 0.
                if (workerSupplyCount > stageData.RemainingWorkerSlotCount) {
                    baseFieldData.curHoldSpawnWorkerSupplyCount = math.min(workerSupplyCount - stageData.RemainingWorkerSlotCount, baseFieldData.maxHoldSpawnWorkerSupplyCount);
                    workerSupplyCount = stageData.RemainingWorkerSlotCount;
                } else {
                    baseFieldData.curHoldSpawnWorkerSupplyCount = 0;
                }
                if (workerSupplyCount <= 0)
                    return;

                baseFieldData.isSpawnWorkerDataDirty = true;
                for (int i = 0; i < workerSupplyCount; i++) {
                    DynamicBuffer<SpawnSupplyData> spawnDataBuffer = GetBufferFromEntity<SpawnSupplyData>(false)[singleton];
                    spawnDataBuffer.Add(new SpawnSupplyData {
                        displayerId = EntityID.SUPPLY_WORKER,
                        contentEntityType = EntityType.Worker,
                        contentEntityId = baseFieldData.spawnWorkerSupplyEntityId,
                        contentEntityLevel = baseFieldData.PeriodSpawnWorkerSupplyLevel
                    });
                    stageData.spawningWorkerSupplyCount++;
                    stageData.isWorkerCountLimitDirty = true;
                }
                // The local stageData copy carries the added pending counts and is written back to
                // the singleton.
                GetComponentDataFromEntity<StageData>(false)[singleton] = stageData;
            }).WithoutBurst().Run();
        }

        public void UpdateSpawnWorkerDuration(DynamicBuffer<MultiTimerData> buffer, int timerIndex, bool force = false) {
            var effectData = GetBuffEffectData(Data.Enum.BuffType.BaseFieldSpawnWorkerTime);
            // The duration is recomputed only when the buff changed or force is set.
            if (effectData.isDirty || force) {
                var duration = torrevanWorld.cfgData.constCfgData.baseFieldPeriodicallySpawnWorkerSupplySeconds;
                var timeData = buffer[timerIndex];
                // The buff value is cut to a whole number before it is multiplied by 60, and the
                // result is floored at 1. For example, 600 with a value of 2.7 gives 600 - 120 =
                // 480.
                timeData.duration = duration - (int)effectData.value.ToDouble() * 60;
                timeData.duration = math.max(1f, timeData.duration);
                buffer[timerIndex] = timeData;
            }
        }

        protected override string Key => "baseField";

        protected override EntityQuery EntityQuery => entityQuery;

        protected override void SerializeEntity(JObject entityJsonObject, Entity entity) {
            var timerData = GetBuffer<MultiTimerData>(entity);
            if (timerData.Length <= TimerIndex)
                return;
            var timeData = timerData[TimerIndex];
            BaseFieldData baseFieldData = GetComponent<BaseFieldData>(entity);
            entityJsonObject.Add("curHoldSpawnWorkerSupplyCount", baseFieldData.curHoldSpawnWorkerSupplyCount);
            entityJsonObject.Add("spawnedWorkerCount", baseFieldData.spawnedWorkerCount);
            // Progress is saved rather than elapsed time, so the restore scales it to the duration
            // the timer has at that moment.
            entityJsonObject.Add("timerProgress", timeData.Progress);
        }

        protected override void DeserializeEntity(JObject entityJsonObject, CellPosData cellPosData) {
            // Only the latest object is kept, and it waits here until OnInitStageDidFinish applies
            // it.
            storageData = entityJsonObject;
        }

        public void OnInitStageDidFinish() {
            // A fresh game has no saved base field to restore.
            if (storageData == null)
                return;
            // Every matching base field receives the same stored values.
            Entities.ForEach((ref BaseFieldData baseFieldData, ref DynamicBuffer<MultiTimerData> timerDataBuffer, in CellPosData cellPosData) => {
                baseFieldData.curHoldSpawnWorkerSupplyCount = storageData["curHoldSpawnWorkerSupplyCount"].Value<int>();
                baseFieldData.spawnedWorkerCount = storageData["spawnedWorkerCount"].Value<int>();
                baseFieldData.isSpawnWorkerDataDirty = true;
                if (timerDataBuffer.Length <= TimerIndex)
                    return;
                var timeData = timerDataBuffer[TimerIndex];
                // A progress of 0.25 on a 480-second duration restores 120 elapsed.
                timeData.elapsed = timeData.duration * storageData["timerProgress"].Value<float>();
                timerDataBuffer[TimerIndex] = timeData;
            }).WithoutBurst().Run();
        }
    }
}
