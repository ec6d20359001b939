using Torrevan.Data.Enum;
using Fenleno.Data;
using Unity.Entities;

namespace Torrevan.ECS
{
    /// <summary>
    /// 建筑的生产逻辑
    /// </summary>
    [UpdateAfter(typeof(BuffSystem))]
    public class BuildingProduceSystem : TorrevanSystem
    {
        private EntityQuery buildingDataEntityQuery;
        protected override void OnCreate()
        {
            base.OnCreate();
            buildingDataEntityQuery = EntityManager.CreateEntityQuery(typeof(BuildingData), typeof(TimerData));
        }

        /// <summary>
        /// Total gold per unit of time from auto-producing buildings: the sum of goldCount divided
        /// by timer duration. For example, 60 gold every 2 seconds adds 30.
        /// </summary>
        public BigNumber GetAutoGoldSpeed()
        {
            var nativeArray = buildingDataEntityQuery.ToEntityArray(Unity.Collections.Allocator.Temp);
            BigNumber gold = 0;
            for (int i = 0; i < nativeArray.Length; i++)
            {
                var entity = nativeArray[i];
                var buildingData = GetComponent<BuildingData>(entity);
                var timerData = GetComponent<TimerData>(entity);
                if (buildingData.produceState == BuildingData.ProduceState.Auto)
                {
                    // A zero duration would divide by zero, so timers are assumed to have a
                    // positive duration.
                    gold += buildingData.goldCount / (BigNumber)timerData.duration;
                }
            }

            return gold;
        }

        /// <summary>
        /// Seconds one round of production takes: the configured base time shortened by the
        /// building produce speed buff, e.g. 60 s with a +0.5 buff gives 40 s.
        /// </summary>
        public float GetProduceDuration(EntityType entityType, int id)
        {
            var buildingCfgData = torrevanWorld.cfgData.GetBuildingCfgData(entityType, id);
            var buff = GetBuffEffectData(BuffType.BuildingProduceGoldSpeed).value.ToDouble();
            return (float)(buildingCfgData.produceTimeBase / (1 + buff));
        }

        /// <summary>
        /// Offline production: the production timers of the mine fields move on by the given
        /// seconds, so the next update pays or readies what they made meanwhile. Base field timers
        /// are moved by AFKSystem itself.
        /// </summary>
        public void SimulateWaitProduceTime(BigNumber seconds)
        {
            float simulateSeconds = (float)seconds.ToDouble();
            Entities.WithAll<MineFieldData>().ForEach((ref TimerData timerData) =>
            {
                timerData.elapsed += simulateSeconds;
            }).WithoutBurst().Run();
        }

        protected override void OnUpdate()
        {
            Entities.ForEach((Entity entity, ref BuildingData buildingData, ref TimerData timerData, in EntityTypeData entityTypeData) =>
            {
                switch (buildingData.produceState)
                {
                    // A new mine field waits out its born animation before it starts producing.
                    case BuildingData.ProduceState.Born:
                        if (!timerData.enabled)
                        {
                            timerData.Enable(HasComponent<MineFieldData>(entity) ? GetComponent<MineFieldData>(entity).bornDuration : 0, 0);
                        }
                        else if (timerData.state == TimerState.TimeUp)
                        {
                            buildingData.produceState = BuildingData.ProduceState.Manual;
                            timerData.Enable(GetProduceDuration(entityTypeData.entityType, buildingData.id), 0);
                            UpdateDisplayer(entity);
                        }
                        break;
                    // Manual: a finished round waits, with its timer stopped, until the player
                    // collects it (WaitForGet to Get).
                    case BuildingData.ProduceState.Manual:
                        timerData.duration = GetProduceDuration(entityTypeData.entityType, buildingData.id);
                        if (buildingData.rewardState == BuildingData.RewardState.Get)
                        {
                            buildingData.rewardState = BuildingData.RewardState.NoReward;
                            AddProducedGold(entity, ref buildingData, ref timerData, 1);
                        }
                        else if (buildingData.rewardState != BuildingData.RewardState.WaitForGet)
                        {
                            timerData.Enable();
                            if (timerData.state == TimerState.TimeUp)
                            {
                                buildingData.rewardState = BuildingData.RewardState.WaitForGet;
                                timerData.Disable();
                            }
                        }
                        break;
                    // Auto: every finished round is paid at once; a round left waiting when the
                    // building turned auto is paid the same way.
                    case BuildingData.ProduceState.Auto:
                        timerData.duration = GetProduceDuration(entityTypeData.entityType, buildingData.id);
                        buildingData.rewardState = BuildingData.RewardState.NoReward;
                        timerData.Enable();
                        if (timerData.TimeUpCount > 0)
                        {
                            AddProducedGold(entity, ref buildingData, ref timerData, timerData.TimeUpCount);
                        }
                        break;
                }
            }).WithoutBurst().Run();
        }

        /// <summary>
        /// Pays roundCount rounds of the building's gold into the bag, with the coin animation,
        /// and starts the next round, keeping any overshoot of the timer.
        /// </summary>
        private void AddProducedGold(Entity entity, ref BuildingData buildingData, ref TimerData timerData, int roundCount)
        {
            var singletonEntity = GetSingletonEntity<SingletonTag>();
            var bagData = GetComponent<BagData>(singletonEntity);
            var goldCount = buildingData.goldCount * roundCount;
            bagData.gold += goldCount;
            bagData.isCurrencyDirty = true;
            SetComponent(singletonEntity, bagData);
            GetBuffer<GoldAnimData>(singletonEntity).Add(new GoldAnimData()
            {
                goldCountPercentage = 1f,
                entity = entity,
                count = goldCount,
                isShowNum = true
            });
            buildingData.getRewardAnimFlag = true;
            timerData.Reclock();
        }
    }
}
