/*
 * Draws a weighted random supply each time a countdown timer on the base field expires, and queues
 * it for spawning. OnUpdate arms the timer with a random duration from the configured range. When
 * the timer reports TimeUp, OnUpdate calls SpawnRandomSupply, disarms the timer so the next update
 * rearms it, and may flag the base field. SpawnRandomSupply filters the shared pool, refills it
 * from config once nothing passes the filter, and picks an entry by weight without replacement.
 * The pick is appended to the SpawnSupplyData buffer on the singleton entity, for
 * SpawnSupplySystem, which this system is ordered before.
 */
using System.Collections.Generic;
using Torrevan.Data.Config;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using EntityID = Torrevan.Data.Enum.EntityID;
using EntityType = Torrevan.Data.Enum.EntityType;
using Random = Unity.Mathematics.Random;

namespace Torrevan.ECS
{
    /// <summary>
    /// 生成随机补给
    /// </summary>
    [UpdateBefore(typeof(SpawnSupplySystem))]
    public class BaseFieldSpawnRandomSupplySystem : TorrevanSystem
    {
        private bool isDebug;
        private EntityQuery supplyEntityQuery;
        /// <summary>
        /// Lower and upper limits, in that order, for each randomly drawn timer duration.
        /// </summary>
        private float2 timeRange;
        /// <summary>
        /// Seeded once in OnCreate; every duration and every pick advances this state, so the whole
        /// sequence follows from that seed.
        /// </summary>
        private Random random;

        private static int TimerIndex => BaseFieldData.SPAWN_RANDOM_SUPPLY_TIMER_DATA_INDEX;

        /// <summary>
        /// Entries not yet drawn in the current cycle. A drawn entry is removed here, and the list
        /// is reloaded only when none of its entries pass the filter.
        /// </summary>
        private readonly List<RandomSupplyCfgData> pool = new List<RandomSupplyCfgData>();
        /// <summary>
        /// Rebuilt from pool before every draw, holding only the entries allowed under the current
        /// base field state.
        /// </summary>
        private readonly List<RandomSupplyCfgData> filteredPool = new List<RandomSupplyCfgData>();

        protected override void OnCreate()
        {
            base.OnCreate();
            supplyEntityQuery = EntityManager.CreateEntityQuery(typeof(SupplyData));
            timeRange = new float2(torrevanWorld.cfgData.constCfgData.randomSupplyTimeLowerLimit,
                torrevanWorld.cfgData.constCfgData.randomSupplyTimeUpperLimit);
            // The seed is the timestamp in whole seconds cast to uint, so worlds created within
            // the same second draw the same sequence.
            var seed = (uint) World.GetExistingSystem<TimestampSystem>().GetTimestampS();
            random = new Random(seed);
        }

        public void SpawnRandomSupply()
        {
            // Filtering runs before every draw because the worker supply level may change between
            // draws. Entries filtered out stay in pool for later draws.
            FilterPool(pool, filteredPool);
            // 池子数据清空，重新获取
            if (filteredPool.Count == 0)
            {
                ResetPool(pool, filteredPool);
            }

            if (filteredPool.Count > 0)
            {
                // 先计算累积权重
                var accumulatedWeight = 0;
                foreach (var cfgData in filteredPool)
                {
                    accumulatedWeight += cfgData.weight;
                }

                // 随机权重 (1 to the total, so each entry gets as many chances as its weight)
                var randomValue = random.NextInt(1, accumulatedWeight + 1);
                // Example: weights 3, 1, 2 give a total of 6. A randomValue of 4 passes the
                // running sum 3, stops at 4, and picks the second entry.
                var curAccumulatedWeight = 0;
                RandomSupplyCfgData randomSupplyCfgData = null;

                // 找到累积权重大于随机权重的下一个
                for (var i = 0; i < filteredPool.Count; ++i)
                {
                    var item = filteredPool[i];

                    curAccumulatedWeight += item.weight;

                    if (randomValue <= curAccumulatedWeight)
                    {
                        randomSupplyCfgData = item;
                        // Removing the pick from both lists makes draws without replacement until
                        // the pool refills. pool is searched by uid because its indices differ
                        // from filteredPool's.
                        filteredPool.RemoveAt(i);
                        for (var index = 0; index < pool.Count; ++index)
                        {
                            if (pool[index].uid == item.uid)
                            {
                                pool.RemoveAt(index);
                                break;
                            }
                        }

                        break;
                    }
                }

                if (isDebug)
                {
                    Debug.Log(
                        $"Random supply, randomValue:{randomValue}/{accumulatedWeight} accumulatedWeight:{curAccumulatedWeight} cfgData:{randomSupplyCfgData?.comment ?? ""}");
                }

                var supplySpawner = GetSingletonEntity<SingletonTag>();
                var spawnList = GetBuffer<SpawnSupplyData>(supplySpawner);

                // If no entry matched, the request still goes out with contentEntityId -1 and the
                // SUPPLY_RANDOM displayer.
                var spawnEntityData = new SpawnSupplyData
                {
                    contentEntityId = randomSupplyCfgData?.uid ?? -1,
                    displayerId = randomSupplyCfgData?.type == RandomSupplyCfgData.Type.Entity ? EntityID.SUPPLY_LIZARD : EntityID.SUPPLY_RANDOM,
                    contentEntityType = EntityType.Null
                };
                spawnList.Add(spawnEntityData);
            }
            else
            {
                Debug.LogError("OpenSupplySystem open random supply error, get null cfgData!");
            }
        }

        /// <summary>
        /// Reloads the config list into pool and filters it again; SpawnRandomSupply calls this
        /// only when filtering left nothing to draw.
        /// </summary>
        void ResetPool(List<RandomSupplyCfgData> pool, ICollection<RandomSupplyCfgData> filteredPool)
        {
            torrevanWorld.cfgData.GetRandomSupplyCfgDataList(0, pool);
            FilterPool(pool, filteredPool);
        }

        /// <summary>
        /// Keeps every entry except Entity supplies that spawn a Worker at a level that is not
        /// positive. With ManualSpawnWorkerSupplyLevel 1 and SpawnEntityLevelOffset -1 the sum is
        /// 0, so the entry is skipped.
        /// </summary>
        void FilterPool(IReadOnlyList<RandomSupplyCfgData> pool, ICollection<RandomSupplyCfgData> filteredPool)
        {
            var baseFieldData = GetSingleton<BaseFieldData>();
            filteredPool.Clear();
            for (var i = 0; i < pool.Count; ++i)
            {
                var cfgData = pool[i];
                // Worker是否解锁
                if (cfgData.type == RandomSupplyCfgData.Type.Entity &&
                    cfgData.SpawnEntityType == EntityType.Worker &&
                    baseFieldData.ManualSpawnWorkerSupplyLevel + cfgData.SpawnEntityLevelOffset <= 0)
                {
                    if (isDebug)
                    {
                        Debug.Log("过滤数据：" + cfgData.comment);
                    }

                    continue;
                }

                filteredPool.Add(cfgData);
            }
        }

        protected override void OnUpdate()
        {
            Entities
                .WithoutBurst()
                .WithName("RandomSupplyTimerTick")
                .ForEach((ref BaseFieldData baseFieldData, DynamicBuffer<MultiTimerData> timerDataBuffer) =>
                {
                    // An entity whose timer buffer is too short to hold this slot is skipped.
                    if (TimerIndex >= timerDataBuffer.Length)
                    {
                        return;
                    }

                    var randomSupplyCdTimer = timerDataBuffer[TimerIndex];
                    // A disabled timer is rearmed with a fresh duration in the configured range.
                    // The modified struct copy must be written back, or the change is lost.
                    if (!randomSupplyCdTimer.enabled)
                    {
                        randomSupplyCdTimer.Enable(random.NextFloat(timeRange[0], timeRange[1]), 0);
                        timerDataBuffer[TimerIndex] = randomSupplyCdTimer;
                    }
                    else if (randomSupplyCdTimer.state == TimerState.TimeUp)
                    {
                        SpawnRandomSupply();
                        // Disabling after the spawn makes the next update rearm the timer with a
                        // new random duration, so each countdown yields one supply.
                        randomSupplyCdTimer.Disable();
                        timerDataBuffer[TimerIndex] = randomSupplyCdTimer;

                        // The base field is flagged only when TimeUpCount is 1.
                        if (randomSupplyCdTimer.TimeUpCount == 1)
                        {
                            baseFieldData.isSpawnedSupplyThisFrame = true;
                        }
                    }
                })
                .Run();
        }
    }
}
