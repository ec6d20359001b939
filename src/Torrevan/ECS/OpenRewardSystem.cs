/*
 * Applies rewards whose state has been set to Open. Each such reward entity with a cell position
 * is handled on the main thread: currency rewards add their count to the singleton's bag and queue
 * a coin animation, and chest rewards pass their item id to AppendOpenChestData as a chest id.
 * Afterwards the reward is reset to Idle, detached from its grid cell and recycled.
 */
using Unity.Entities;

namespace Torrevan.ECS
{
    /// <summary>
    /// 打开奖励系统
    /// </summary>
    public class OpenRewardSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            // WithoutBurst with Run keeps the lambda on the main thread, which the managed calls
            // inside, such as torrevanWorld and singleton lookups, need.
            Entities
                .WithAll<CellPosData>()
                .ForEach((Entity entity, ref RewardData rewardData, in CellPosData cellPosData) =>
                {
                    if (rewardData.state == RewardData.State.Open)
                    {
                        switch (rewardData.itemType)
                        {
                            case Torrevan.Data.Enum.ItemType.Currency:
                            {
                                Entity singletonEntity = GetSingletonEntity<SingletonTag>();
                                // The bag is read fresh for each reward, so several rewards opened
                                // in one update add up instead of overwriting each other.
                                BagData bagData = GetSingleton<BagData>();

                                if (rewardData.itemId == Torrevan.Data.Enum.ItemID.CURRENCY_GOLD)
                                {
                                    bagData.gold += rewardData.count;
                                    bagData.isCurrencyDirty = true;
                                    SetComponent(singletonEntity, bagData);

                                    var goldAnimDatas = GetBuffer<GoldAnimData>(singletonEntity);
                                    goldAnimDatas.Add(new GoldAnimData()
                                        {goldCountPercentage = 1f, entity = entity, itemID = Torrevan.Data.Enum.ItemID.CURRENCY_GOLD, isShowNum = true, count = rewardData.count});
                                }

                                if (rewardData.itemId == Torrevan.Data.Enum.ItemID.CURRENCY_TECH)
                                {
                                    bagData.techPoint += rewardData.count;
                                    bagData.isCurrencyDirty = true;
                                    SetComponent(singletonEntity, bagData);

                                    var goldAnimDatas = GetBuffer<GoldAnimData>(singletonEntity);
                                    // The animation fraction scales with the amount: 15 tech gives
                                    // 1 and 3 gives 0.2, while gold always uses 1.
                                    goldAnimDatas.Add(new GoldAnimData()
                                    {
                                        goldCountPercentage = (float)(rewardData.count.ToDouble() / 15f), entity = entity, itemID = Torrevan.Data.Enum.ItemID.CURRENCY_TECH, isShowNum = true,
                                        count = rewardData.count});
                                }

                                break;
                            }

                            case Torrevan.Data.Enum.ItemType.Chest:
                            {
                                AppendOpenChestData(rewardData.itemId);
                            }
                                break;
                        }

                        // This cleanup runs for every opened reward, including item types with no
                        // case above.
                        rewardData.state = RewardData.State.Idle;
                        CellData cellData = GetCellData(entity);
                        // The cell is cleared only while it still points at this entity, so
                        // another entity that has taken the cell keeps it.
                        if (cellData.entity == entity)
                        {
                            SetCellDataEntity(cellData, Entity.Null);
                        }

                        torrevanWorld.entityController.RecycleEntity(entity);
                    }
                })
                .WithoutBurst()
                .Run();
        }
    }
}
