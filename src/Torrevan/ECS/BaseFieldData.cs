/*
 * Holds a base's worker-spawn settings and counters, and derives the manual and periodic spawn
 * levels from the spawned count. Integer division raises the manual level by one every
 * spawnWorkerLevelUpIntervalCount workers, so that count must be nonzero. With an interval of 5
 * and 12 workers spawned, the manual level is 3 and the periodic level is one lower but at least
 * 1, here 2.
 */
using Unity.Entities;
using UnityEngine.Scripting;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public struct BaseFieldData : IComponentData
    {
        public const int SPAWN_WORKER_TIMER_DATA_INDEX = 0;
        public const int SPAWN_RANDOM_SUPPLY_TIMER_DATA_INDEX = 1;
        public bool playBornAnimFlag;
        public bool isSpawnWorkerDataDirty;
        public ManualSpawnWorkerState manualSpawnWorkerState;
        public float spawnWorkerSupplyInterval;
        public int spawnWorkerSupplyEntityId;
        public int spawnedWorkerCount;
        /// <summary>
        /// 每生成m个工人就升一级
        /// </summary>
        public int spawnWorkerLevelUpIntervalCount;

        public bool isSpawnedSupplyThisFrame;
        public int curHoldSpawnWorkerSupplyCount;
        public int maxHoldSpawnWorkerSupplyCount;

        /// <summary>
        /// 手动生成工人数量，即基地上升级按钮的等级
        /// </summary>
        public int ManualSpawnWorkerSupplyLevel => 1 + spawnedWorkerCount / spawnWorkerLevelUpIntervalCount;

        /// <summary>
        /// 定时随机生成的工人数量
        /// </summary>
        public int PeriodSpawnWorkerSupplyLevel => math.max(1, ManualSpawnWorkerSupplyLevel - 1);

        public enum ManualSpawnWorkerState
        {
            Idle,
            TrySpawn,
            FailNoEnoughGold,
            FailNoSlot
        }
    }
}
