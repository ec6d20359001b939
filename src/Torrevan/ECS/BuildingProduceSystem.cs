using Fenleno.Core;
using Torrevan.Data.Event;
using Torrevan.Data.Enum;
using Fenleno.Data;
using Fenleno.ECS;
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
    }
}
