/*
 * Opens supply entities whose state is TryOpen. Each one is moved to Opening at once so it is
 * handled a single time, its content is applied, and its timer is started with the supply's open
 * duration. Worker content becomes a spawn request on the singleton's SpawnWorkerData buffer at
 * the supply's cell and marks the open-supply guide finished, and gold reward content is added to
 * the bag with a coin animation. Random content looks up a random-supply config and either grants
 * gold scaled by the current automatic gold rate or requests a worker whose level may drop to that
 * of a single lowest-level worker on the field.
 */
using Unity.Entities;
using Torrevan.Data.Config;
using Fenleno.Data;
using Unity.Mathematics;
using Unity.Collections;

namespace Torrevan.ECS
{
    public class OpenSupplySystem : TorrevanSystem
    {
        private BuildingProduceSystem buildingProduceSystem;
        /// <summary>
        /// Covers every entity with WorkerData; used to find the lowest worker level when a random
        /// supply spawns a worker.
        /// </summary>
        private EntityQuery workerEntityQuery;

        protected override void OnCreate()
        {
            base.OnCreate();
            // Looked up once at creation; random gold supplies read its automatic gold rate.
            buildingProduceSystem = World.GetExistingSystem<BuildingProduceSystem>();
            workerEntityQuery = GetEntityQuery(typeof(WorkerData));
        }

        protected override void OnUpdate()
        {
            var singletonEntity = GetSingletonEntity<SingletonTag>();
            // WithoutBurst with Run keeps the lambda on the main thread, as the managed system and
            // config calls inside require.
            Entities
                .WithAll<CellPosData>()
                .ForEach((Entity entity, ref SupplyData supplyData, ref TimerData timerData,
                    in CellPosData cellPosData) =>
                {
                    if (supplyData.state == SupplyData.State.TryOpen)
                    {
                        // Switching the state before applying the content keeps the supply from
                        // being opened again on a later update.
                        supplyData.state = SupplyData.State.Opening;

                        //1.数据处理
                        switch (supplyData.contentEntityType)
                        {
                            //1.1 实体
                            case Torrevan.Data.Enum.EntityType.Worker:
                                var spawnWorkerBuffer = GetBufferFromEntity<SpawnWorkerData>()[singletonEntity];
                                spawnWorkerBuffer.Add(new SpawnWorkerData() {
                                    row = cellPosData.row, col = cellPosData.col,
                                    id = supplyData.contentEntityId,
                                    level = supplyData.contentEntityLevel,
                                    targetPosition = new int2(-1, -1)
                                });
                                
                                //引导打开
                                World.GetExistingSystem<SpawnGuideSystem>().SetGuideFinished(Torrevan.Data.Enum.GuideType.OpenSupplyGuide);
                                break;
                            //1.2 奖励
                            case Torrevan.Data.Enum.EntityType.Reward:
                                var bagData = GetComponentDataFromEntity<BagData>()[singletonEntity];
                                // Only the gold reward id is handled; any other reward id leaves
                                // the bag unchanged and queues no animation.
                                if (supplyData.contentEntityId == Torrevan.Data.Enum.EntityID.REWARD_GOLD)
                                {
                                    bagData.isCurrencyDirty = true;
                                    bagData.gold += supplyData.contentCount;
                                    GetComponentDataFromEntity<BagData>()[singletonEntity] = bagData;
                                    
                                    var goldAnimDatas = GetBufferFromEntity<GoldAnimData>();
                                    // Unlike the random gold case, this animation sets no count
                                    // and no isShowNum.
                                    goldAnimDatas[singletonEntity].Add(new GoldAnimData()
                                        {goldCountPercentage = 1f, entity = entity});
                                }

                                break;
                            case Torrevan.Data.Enum.EntityType.Null: //随机
                            {
                                RandomSupplyCfgData randomSupplyCfgData =
                                    torrevanWorld.cfgData.GetRandomSupplyCfgData(supplyData.contentEntityId);
                                // A missing config is skipped without any message, but the timer
                                // below still starts.
                                if (randomSupplyCfgData != null)
                                {
                                    switch (randomSupplyCfgData.type)
                                    {
                                        case RandomSupplyCfgData.Type.Gold:
                                            // Example: a rate of 2 and a param of 30 grant 60
                                            // gold.
                                            var goldCount = buildingProduceSystem.GetAutoGoldSpeed() *
                                                            randomSupplyCfgData.ParamFloatValue;
                                            var bagData1 = GetComponentDataFromEntity<BagData>()[singletonEntity];
                                            bagData1.isCurrencyDirty = true;
                                            bagData1.gold += goldCount;
                                            GetComponentDataFromEntity<BagData>()[singletonEntity] = bagData1;
                                            
                                            var goldAnimDatas = GetBufferFromEntity<GoldAnimData>();
                                            goldAnimDatas[singletonEntity].Add(new GoldAnimData()
                                                {goldCountPercentage = 1f, entity = entity, count = goldCount, isShowNum = true});
                                            break;


                                        case RandomSupplyCfgData.Type.Entity:
                                            if (randomSupplyCfgData.SpawnEntityType ==
                                                Torrevan.Data.Enum.EntityType.Worker)
                                            {
                                                var baseFieldData = GetSingleton<BaseFieldData>();
                                                // The level is the periodic spawn level plus the
                                                // config's offset, kept at 1 or more: base 2 with
                                                // offset -3 gives 1.
                                                int level = baseFieldData.PeriodSpawnWorkerSupplyLevel + randomSupplyCfgData.SpawnEntityLevelOffset;
                                                level = math.max(1, level);
                                                //1.1 获取当前场上的所有工人
                                                NativeArray<Entity> workers = workerEntityQuery.ToEntityArray(Allocator.TempJob);

                                                //1.2 工人信息
                                                int minLevel = int.MaxValue;
                                                int minCount = 0;
                                                // Finds the lowest level on the field and how many
                                                // workers share it; with no workers, minCount stays
                                                // 0.
                                                for (int i = 0; i < workers.Length; i++)
                                                {
                                                    var curWorkerLevel = GetComponentDataFromEntity<LevelData>(true)[workers[i]];
                                                    if (curWorkerLevel.level < minLevel)
                                                    {
                                                        minLevel = curWorkerLevel.level;
                                                        minCount = 1;
                                                    }
                                                    else if (curWorkerLevel.level == minLevel)
                                                    {
                                                        minCount++;
                                                    }
                                                }

                                                // The array is released as soon as the scan ends,
                                                // because a TempJob allocation must be disposed
                                                // explicitly.
                                                workers.Dispose();

                                                // A computed level of 4 with workers at 2, 3 and 5
                                                // spawns at 2; workers at 2, 2 and 5 leave it at 4,
                                                // as does an empty field.
                                                if (minCount == 1 && minLevel < level)
                                                {
                                                    level = minLevel;
                                                }

                                                var spawnWorkerBuffer1 = GetBufferFromEntity<SpawnWorkerData>()[singletonEntity];
                                                spawnWorkerBuffer1.Add(new SpawnWorkerData() {
                                                    row = cellPosData.row, col = cellPosData.col,
                                                    id = 0,
                                                    level = level,
                                                    targetPosition = new int2(-1, -1)
                                                });
                                            }
                                            else
                                            {
                                                // Random supplies spawn only workers; any other
                                                // entity type is logged and nothing spawns.
                                                UnityEngine.Debug.LogError(
                                                    string.Format(
                                                        "OpenSupplySystem unhandled EntityType:{0}",
                                                        (Torrevan.Data.Enum.EntityType)randomSupplyCfgData.ParamIntArray[0]));
                                            }

                                            break;
                                        default:
                                            UnityEngine.Debug.LogError(
                                                string.Format("OpenSupplySystem unhandled type:{0}",
                                                    randomSupplyCfgData.type));
                                            break;
                                    }
                                }
                            }
                                break;
                            // Other content types apply nothing, but the supply still turns
                            // Opening and its timer still starts.
                            default:
                                break;
                        }
                        
                        //2.启动计时器
                        timerData.Enable(supplyData.openDuration);
                    }
                })
                .WithoutBurst()
                .Run();
        }
    }
}
