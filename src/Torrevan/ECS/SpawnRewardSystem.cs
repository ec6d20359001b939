/*
 * Drains the SpawnRewardData buffer on the singleton entity, last request first, turning each
 * request into a reward entity on one grid cell. Each reward starts Idle, with item type, id and
 * count copied from the request. Both displayerId and entityID are set to the request's rewardId.
 */
using Unity.Entities;
using Torrevan.Data.Enum;
using Unity.Transforms;
using UnityEngine;
using Unity.Mathematics;
using Fenleno;

namespace Torrevan.ECS
{
    public class SpawnRewardSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            GridData gridData = GetComponent<GridData>(singletonEntity);
            DynamicBuffer<SpawnRewardData> datas = EntityManager.GetBuffer<SpawnRewardData>(singletonEntity);
            while (datas.Length > 0)
            {
                int index = datas.Length - 1;
                SpawnRewardData spawnRewardData = datas[index];
                Entity entity = torrevanWorld.entityController.GetEntity(EntityType.Reward, spawnRewardData.rewardId);
                CellData cell = gridData.GetCellData(EntityManager, spawnRewardData.row, spawnRewardData.col);
                // Occupies only the single cell at the request's row and col.
                AddCellData(entity, cell, true);
                EntityManager.SetComponentData(entity, new RewardData()
                {
                    state = RewardData.State.Idle,
                    displayerId = spawnRewardData.rewardId,
                    itemType = spawnRewardData.itemType,
                    itemId = spawnRewardData.itemId,
                    count = spawnRewardData.count,
                    entityID = spawnRewardData.rewardId
                });

                torrevanWorld.entityController.UpdateDisplayer(entity);
                //刷新
                datas = EntityManager.GetBuffer<SpawnRewardData>(singletonEntity);
                // Fetched again before removal, since a structural change above would invalidate
                // the earlier buffer handle.
                datas.RemoveAt(index);
            }
        }
    }
}
