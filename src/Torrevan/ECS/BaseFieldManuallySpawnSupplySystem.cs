/*
 * Handles a request to buy a worker supply at the base field. Each update it reads the field's
 * manual spawn state and, when a spawn succeeds, charges gold from the BagData singleton and
 * queues a worker SpawnSupplyData entry on the singleton entity's buffer. SpawnWorker checks free
 * worker slots in StageData and updates the field and stage counters. GetSpawnWorkerGoldCost
 * prices the next worker from config and the purchase discount buff. The attributes run it after
 * the slot check and before the system that uses the queued supplies.
 */
using Torrevan.Data.Enum;
using Unity.Burst;
using Unity.Entities;
using Fenleno.Data;

namespace Torrevan.ECS {
    [UpdateAfter(typeof(CheckWorkerSlotSystem))]
    [UpdateBefore(typeof(SpawnSupplySystem))]
    public class BaseFieldManuallySpawnSupplySystem : TorrevanSystem {
        protected override void OnUpdate() {
            Entities.ForEach((Entity entity, ref BaseFieldData baseFieldData) => {
                // A failure state is cleared back to Idle on the next update, and TrySpawn is the
                // only state that does any work.
                switch (baseFieldData.manualSpawnWorkerState) {
                    case BaseFieldData.ManualSpawnWorkerState.FailNoSlot:
                    case BaseFieldData.ManualSpawnWorkerState.FailNoEnoughGold: {
                        baseFieldData.manualSpawnWorkerState = BaseFieldData.ManualSpawnWorkerState.Idle;
                        break;
                    }
                    case BaseFieldData.ManualSpawnWorkerState.TrySpawn: {
                        BagData bagData = GetSingleton<BagData>();
                        var goldCost = GetSpawnWorkerGoldCost(baseFieldData);
                        // Gold is checked before SpawnWorker, so a failed price check leaves slots
                        // and counters untouched. If SpawnWorker then fails for lack of a slot, no
                        // gold is taken.
                        if (bagData.gold < goldCost) {
                            baseFieldData.manualSpawnWorkerState = BaseFieldData.ManualSpawnWorkerState.FailNoEnoughGold;
                        } else if (SpawnWorker(ref baseFieldData)) {
                            // BagData is a local copy, so the deduction and dirty flag take effect
                            // only when written back on the next lines.
                            bagData.gold -= goldCost;
                            bagData.isCurrencyDirty = true;
                            SetSingletonComponent<BagData>(bagData);
                        }
                        break;
                    }
                }
            }).WithoutBurst().Run();
        }

        public bool SpawnWorker(ref BaseFieldData baseFieldData) {
            StageData stageData = GetSingleton<StageData>();

            if (stageData.IsWorkerSlotFull) {
                baseFieldData.manualSpawnWorkerState = BaseFieldData.ManualSpawnWorkerState.FailNoSlot;
                return false;
            }

            baseFieldData.isSpawnWorkerDataDirty = true;
            // Raising this count moves the next GetSpawnWorkerGoldCost lookup along the config
            // table: after 3 spawns, the price comes from entry 4.
            baseFieldData.spawnedWorkerCount++;

            baseFieldData.manualSpawnWorkerState = BaseFieldData.ManualSpawnWorkerState.Idle;

            baseFieldData.isSpawnedSupplyThisFrame = true;
            var singletonEntity = GetSingletonEntity<SingletonTag>();
            DynamicBuffer<SpawnSupplyData> spawnDataBuffer = GetBuffer<SpawnSupplyData>(singletonEntity);
            spawnDataBuffer.Add(new SpawnSupplyData {
                displayerId = EntityID.SUPPLY_WORKER,
                contentEntityType = EntityType.Worker,
                contentEntityId = baseFieldData.spawnWorkerSupplyEntityId,
                contentEntityLevel = baseFieldData.ManualSpawnWorkerSupplyLevel
            });
            // StageData is a copy, so the pending count and dirty flag only apply once it is
            // written back below.
            stageData.spawningWorkerSupplyCount++;
            stageData.isWorkerCountLimitDirty = true;
            SetSingletonComponent<StageData>(stageData);
            return true;
        }

        public bool IsEnoughSourceToSpawnWorker(BaseFieldData baseFieldData) {
            BagData bagData = GetSingleton<BagData>();
            // This makes the same comparison OnUpdate makes, so it tells in advance whether
            // TrySpawn would pass the gold check.
            return bagData.gold >= GetSpawnWorkerGoldCost(baseFieldData);
        }

        public BigNumber GetSpawnWorkerGoldCost(BaseFieldData baseFieldData) {
            var spawnWorkerCfgData = torrevanWorld.cfgData.GetSpawnWorkerCfgData(baseFieldData.spawnedWorkerCount + 1);
            BigNumber discount = 1;
            var effect = GetBuffEffectData(Data.Enum.BuffType.BuyWorkerDiscount);
            // A zero or negative buff value keeps the divisor at 1. With a buff value of 2, a cost
            // of 100 becomes 50.
            if (effect.value > 0)
                discount = effect.value;
            return spawnWorkerCfgData.cost / discount;
        }
    }
}
