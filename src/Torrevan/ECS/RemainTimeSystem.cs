/*
 * Fills RemainTimeData for every entity with HealthData. Each frame, every such entity is reset to
 * not attacked. If any TargetData names it as mineTarget, it gets a rounded countdown built from
 * its current health divided by the damage value. The queries are built in OnStartRunning, and the
 * arrays are allocated and disposed within each update.
 */
using System;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Fenleno.Data;

namespace Torrevan.ECS
{
    /// <summary>
    /// 目前只计算正在被攻击的矿机的剩余时间 计算只取整
    //正在攻击的目标存在一帧的延时 最坏情况下 剩余时间应该会计算两次
    /// </summary>
    [UpdateAfter(typeof(MiningSystem))]
    public class RemainTimeSystem : TorrevanSystem
    {
        private NativeArray<TargetData> targetComponents;
        private NativeArray<Entity> mineEntities;
        private EntityQuery entityTargetDataQuery;
        private EntityQuery entityMineQuery;

        protected override void OnStartRunning()
        {
            entityTargetDataQuery = GetEntityQuery(typeof(TargetData));
            entityMineQuery = GetEntityQuery(typeof(HealthData));
        }
        protected override void OnUpdate()
        {
         targetComponents = entityTargetDataQuery.ToComponentDataArray<TargetData>(Allocator.TempJob);
         mineEntities = entityMineQuery.ToEntityArray(Allocator.TempJob);

         for(int i=0; i < mineEntities.Length; i++)
         {
            Entity entity = mineEntities[i];
            // A new RemainTimeData also zeroes time, so an entity nobody targets shows no stale
            // countdown.
            SetComponent(entity, new RemainTimeData(){beAttacked = false});
            for(int j =0; j < targetComponents.Length; j++)
            {
                if(mineEntities[i] == targetComponents[j].mineTarget &&
                    targetComponents[j].mineTarget != Entity.Null){
                    int4 time = CaculateRemainTime(GetComponent<HealthData>(mineEntities[i]).damage, GetComponent<HealthData>(mineEntities[i]).currentHealth);
                    SetComponent(mineEntities[i], new RemainTimeData(){
                        beAttacked = true, time = time});
                    break;
                }
            }
         }
            targetComponents.Dispose();
            mineEntities.Dispose();
        }

        /// <summary>
        /// Returns days, hours, minutes and seconds, filling only the two largest units. Examples:
        /// 90061 seconds gives (1,1,0,0), 3700 gives (0,1,1,0) and 125 gives (0,0,2,0). At most 60
        /// seconds is rounded up to tens, so 37 gives 40 and 60 gives 60; 5 or less shows 5.
        /// Exactly 3600 falls to the minutes branch and gives 60 minutes.
        /// </summary>
        public int4 CaculateRemainTime(BigNumber damage, BigNumber health)
        {
            int4 output = new int4();
            int time = (int)Math.Ceiling((health / damage).ToDouble());
            for(int i =0; i<4; i++){
                output[i] = 0;
            }
            if(time > 86400){
                output[0] = time / 86400;
                output[1] = (time % 86400) / 3600;
            }else if(time > 3600){
                output[1] = time / 3600;
                output[2] = (time % 3600) / 60;
            }else if(time > 60){
                output[2] = time / 60;
            }else if(time > 5){
				var dt = (double)time;
                dt /= 10;
                dt = Math.Ceiling(dt);
                dt *= 10;
                output[3] = (int)dt;
            }else if(time <= 5){
                output[3] = 5;
            }

            return output;
        }
    }
}
