/*
 * Turns queued chest-opening requests into bag items. Requests enter through AppendOpenChestData
 * as Idle entries on the singleton's OpenChestData buffer. Each update OnUpdate looks only at the
 * first entry; if it is still Idle, it clears the singleton's BagItemData buffer, fills it with a
 * tech-currency stack plus fixed or randomly rolled cards, and marks the entry Opening so it is
 * not rolled again. Random chests roll card counts per rarity from weight tables, pick distinct
 * card kinds for the current stage, then split each rarity's count among those kinds. When the
 * request buffer is empty and the stage is showing its reward, the pass-stage system is told its
 * animation has finished.
 */
using System.Collections.Generic;
using Unity.Burst.CompilerServices;
using Unity.Entities;
using Fenleno.Data;
using Random = UnityEngine.Random;
using Unity.Mathematics;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using UnityEngine;

namespace Torrevan.ECS
{
    /// <summary>
    /// 开宝箱系统
    /// </summary>
    public class OpenChestSystem : TorrevanSystem
    {
        /// <summary>
        /// Shuffled indices into one rarity's card-ID list, trimmed to the wanted kind count;
        /// GetRandomSequenceList rebuilds it on every call.
        /// </summary>
        private readonly List<int> sequenceList = new List<int>(); //存储已获得卡牌的序列
        /// <summary>
        /// Card count per kind, index-aligned with cardCfgDatas; CalculateKindCardsCount rebuilds
        /// it and the per-rarity CreateRandomCard reads it.
        /// </summary>
        private readonly List<int> kindCardCountList = new List<int>();
        /// <summary>
        /// Running totals of the weights in one weight table, one entry per value-weight pair;
        /// rebuilt on every CalculateWeight call.
        /// </summary>
        private readonly List<int> sectionList = new List<int>(); //最大值区间

        /// <summary>
        /// Cleared by CalculateCardKind on every call, so it holds the kinds of one rarity at a
        /// time.
        /// </summary>
        private readonly List<CardCfgData> cardCfgDatas =
            new List<CardCfgData>(); //抽到当前稀有度的卡牌种类

        /// <summary>
        /// Per-rarity card totals for the current random chest; CreateRandomCard resets rarities 1
        /// to 3 and derives rarity 0 as the remainder of the chest's total.
        /// </summary>
        private int rarity0CardCount = 0; //随机普通卡的数量
        private int rarity1CardCount = 0; //随机精英卡的数量
        private int rarity2CardCount = 0; //随机稀有卡的数量
        private int rarity3CardCount = 0; //随机稀有卡的数量

        /// <summary>
        /// Fetched in OnUpdate right before OpenChest, so every Create method writes into the
        /// buffer taken in the current update.
        /// </summary>
        private DynamicBuffer<BagItemData> bagItemBuffer;
        private PassStageSystem passStageSystem;

        protected override void OnStartRunning()
        {
            base.OnStartRunning();

            passStageSystem = World.GetExistingSystem<PassStageSystem>();
        }

        protected override void OnUpdate()
        {
            Entity entity = GetSingletonEntity<SingletonTag>();
            var openChestDatas = GetBuffer<OpenChestData>(entity);

            // Only the head of the request queue is examined; entries behind it wait until it
            // leaves the buffer.
            if (openChestDatas.Length != 0)
            {
                bagItemBuffer = GetBuffer<BagItemData>(entity);
                OpenChestData openChestData = openChestDatas[0];
                if (openChestData.state == OpenChestData.State.Idle)
                {
                    OpenChest(torrevanWorld.cfgData.GetChestCfgData(openChestData.chestId), openChestData.entityID);
                    // OpenChestData is a struct copy, so without the write-back the same request
                    // would stay Idle and be rolled again on the next update.
                    openChestData.state = OpenChestData.State.Opening;
                    openChestDatas[0] = openChestData;
                    return;
                }
            }
            else
            {
                // This branch runs only when no chest request is queued, so the stage callback
                // waits until every queued chest has left the buffer.
                StageData stageData = GetComponent<StageData>(entity);
                if (stageData.passStageAnimState == StageData.PassStageAnimState.ShowReward)
                {
                    passStageSystem.OnCurrentPassStageAnimFinish();
                }
            }
        }

        public void AppendOpenChestData(int chestId)
        {
            // Negative ids are ignored; a valid id is looked up so the stored chest id and reward
            // id come from configuration.
            if (chestId < 0)
            {
                return;
            }

            Entity entity = GetSingletonEntity<SingletonTag>();
            var openChestDatas = GetBuffer<OpenChestData>(entity);
            ChestCfgData chestCfgData = torrevanWorld.cfgData.GetChestCfgData(chestId);
            openChestDatas.Add(new OpenChestData
            {
                state = OpenChestData.State.Idle, chestId = chestCfgData.id, entityID = chestCfgData.rewardId
            });
        }

        private void OpenChest(ChestCfgData chestCfgData, int entityId)
        {
            // Clearing first leaves only this chest's items in the buffer; CreateTech runs before
            // the card methods, so the tech stack, when present, is the first entry.
            bagItemBuffer.Clear();
            CreateTech(chestCfgData);
            if (chestCfgData.type == ChestCfgData.Type.Fixed)
            {
                CreateFixedCard(chestCfgData);
            }
            else
            {
                CreateRandomCard(chestCfgData);
            }
        }

        private void CreateTech(ChestCfgData chestCfgData)
        {
            // Both bounds zero means the chest gives no tech and no item is added.
            if (chestCfgData.techCountMin == 0 && chestCfgData.techCountMax == 0)
            {
                return;
            }

            // Unity's int Random.Range excludes its max, so min 3 and max 5 yield 3 or 4, never 5;
            // equal bounds skip the roll.
            int techCount = chestCfgData.techCountMin == chestCfgData.techCountMax
                ? chestCfgData.techCountMin
                : Random.Range(chestCfgData.techCountMin, chestCfgData.techCountMax);
            BagItemData bagItemData = new BagItemData
            {
                itemType = ItemType.Currency, id = ItemID.CURRENCY_TECH, count = techCount, rarity = -1
            };
            bagItemBuffer.Add(bagItemData);
            AddBagItemData(bagItemData);
        }

        private void CreateFixedCard(ChestCfgData chestCfgData)
        {
            // Each pair is passed to GetCardCfgData in the same id-then-rarity order as the random
            // path; immobilizationCardCounts at the same index gives the count, so it needs at
            // least as many entries.
            for (int i = 0; i < chestCfgData.immobilizationCards.Length; i++)
            {
                var cardCfgData =
                    torrevanWorld.cfgData.GetCardCfgData(chestCfgData.immobilizationCards[i][0],
                        chestCfgData.immobilizationCards[i][1]);
                BagItemData bagItemData = new BagItemData
                {
                    itemType = cardCfgData.itemType, id = cardCfgData.id, rarity = cardCfgData.rarity,
                    count = chestCfgData.immobilizationCardCounts[i], level = 1
                };
                bagItemBuffer.Add(bagItemData);
                AddBagItemData(bagItemData);
            }
        }

        private void CreateRandomCard(ChestCfgData chestCfgData)
        {
            rarity1CardCount = 0;
            rarity2CardCount = 0;
            rarity3CardCount = 0;

            // A zero floor skips the roll and leaves that rarity at zero cards; otherwise the
            // count is the floor plus a drawn value, e.g. floor 1 plus a drawn 2 gives 3.
            if (chestCfgData.floorCardRarity1 != 0)
            {
                rarity1CardCount = chestCfgData.floorCardRarity1 + CalculateWeight(chestCfgData.weightsRarity1);
            }

            if (chestCfgData.floorCardRarity2 != 0)
            {
                rarity2CardCount = chestCfgData.floorCardRarity2 + CalculateWeight(chestCfgData.weightsRarity2);
            }

            if (chestCfgData.floorCardRarity3 != 0)
            {
                rarity3CardCount = chestCfgData.floorCardRarity3 + CalculateWeight(chestCfgData.weightsRarity3);
            }

            // Common cards fill the rest: a total of 10 with 3, 1 and 0 higher-rarity cards leaves
            // 6.
            rarity0CardCount = chestCfgData.randomCardTotalCount - rarity1CardCount - rarity2CardCount - rarity3CardCount;

            if (rarity0CardCount < 0)
            {
                // The error is only logged; processing continues with the computed count.
                Debug.LogError(string.Format("随机宝箱的稀有卡数量已超过随机卡箱总数量, ChestCfgData type:{0} id:{1}",
                    chestCfgData.type, chestCfgData.id));
            }

            // Every rarity is processed even with a zero count; kinds are still chosen, but all
            // shares come out zero and no item is added.
            CreateRandomCard(rarity0CardCount, chestCfgData.cardKindRarity0, 0);
            CreateRandomCard(rarity1CardCount, chestCfgData.cardKindRarity1, 1);
            CreateRandomCard(rarity2CardCount, chestCfgData.cardKindRarity2, 2);
            CreateRandomCard(rarity3CardCount, chestCfgData.cardKindRarity3, 3);
        }

        private void CreateRandomCard(int cardCount, int kindCount, int rarity)
        {
            // The split is sized by the kinds just chosen, so these calls must run in this order,
            // and both lists stay index-aligned for the loop below.
            CalculateCardKind(kindCount, rarity);
            CalculateKindCardsCount(cardCount, cardCfgDatas);
            for (int i = 0; i < cardCfgDatas.Count; i++)
            {
                // Kinds with a zero share are dropped, so bag items are created only for nonzero
                // shares.
                if (kindCardCountList[i] != 0)
                {
                    CardCfgData cardCfgData = torrevanWorld.cfgData.GetCardCfgData(cardCfgDatas[i].id, cardCfgDatas[i].rarity);
                    BagItemData bagItemData = new BagItemData
                    {
                        itemType = cardCfgData.itemType, id = cardCfgData.id, rarity = cardCfgData.rarity,
                        count = kindCardCountList[i], level = 1
                    };
                    AddBagItemData(bagItemData);
                    bagItemBuffer.Add(bagItemData);
                }
            }
        }

        private int CalculateWeight(int[] weightArray)
        {
            // weightArray is read as value-weight pairs: even indices hold the values returned,
            // odd indices their weights.
            int maxWeight = 0;
            sectionList.Clear();
            //从数组中获取最大值区间
            for (int i = 1; i < weightArray.Length; i += 2)
            {
                // For {0,5,1,3,2,2} the bounds become 5, 8 and 10.
                maxWeight += weightArray[i];
                sectionList.Add(maxWeight);
            }

            // The roll runs from 1 to the total inclusive and matches the first bound it does not
            // pass, so each entry gets as many chances as its weight.
            int randomWeight = Random.Range(1, maxWeight + 1);
            // In that example a roll of 7 passes 5 but not 8, so index 1 matches and
            // weightArray[2], the value 1, is returned.
            for (int i = 0; i < sectionList.Count; i++)
            {
                if (randomWeight <= sectionList[i])
                {
                    return weightArray[i * 2];
                }
            }

            // Reached when every weight is zero or the array is empty: the roll is 1, no bound
            // reaches it, and 0 is added to the floor.
            Debug.LogError("没有找到对应的权重区间");
            return 0;
        }

        private void CalculateCardKind(int kindCount, int rarity)
        {
            // The stage id limits which card IDs of this rarity can be picked.
            StageData stageData = GetSingleton<StageData>();
            cardCfgDatas.Clear();
            // A kind count of 0 is treated as 1, so a rarity that has cards spreads them over at
            // least one kind.
            if (kindCount == 0)
            {
                kindCount = 1;
            }

            torrevanWorld.cfgData.GetCardRarityCardsID(rarity, stageData.id, out List<int> cardsID);
            // Indices are drawn without repeats, so no kind is picked twice; with fewer stage
            // cards than kindCount all of them are used, and with none the rarity yields nothing.
            GetRandomSequenceList(cardsID.Count, kindCount);
            for (var i = 0; i < sequenceList.Count; i++)
            {
                cardCfgDatas.Add(torrevanWorld.cfgData.GetCardCfgData(cardsID[sequenceList[i]], rarity));
            }
        }

        private void CalculateKindCardsCount(int cardCount, List<CardCfgData> cardKind)
        {
            kindCardCountList.Clear();
            // With no kinds the list stays empty, and the caller's loop runs zero times.
            if (cardKind.Count == 0)
            {
                return;
            }

            // m is the even share rounded down: 10 cards over 3 kinds gives 3, so each earlier
            // step is 1 or 2.
            int m = cardCount / cardKind.Count;
            int totalCardCount = 0;
            for (int i = 0; i < cardKind.Count; i++)
            {
                if (i != cardKind.Count - 1)
                {
                    // The int Range excludes m, so each step adds 1 to m-1, and with m of 1 or
                    // less it returns 1; no step takes more than the cards still left.
                    int step = math.min(Random.Range(1, m), cardCount - totalCardCount);
                    totalCardCount += step;
                    // Each entry holds its own step, and the last entry takes cardCount minus
                    // the sum of all earlier steps.
                    kindCardCountList.Add(step);
                }
                else
                {
                    // With 10 cards and earlier steps of 1 and 2, the last kind receives 7;
                    // because it takes the remainder, the shares always sum to cardCount.
                    kindCardCountList.Add((cardCount - totalCardCount));
                }
            }
        }

        private void GetRandomSequenceList(int total, int n)
        {
            sequenceList.Clear();
            if (total == 0)
            {
                return;
            }

            for (int i = 0; i < total; i++)
            {
                sequenceList.Add(i);
            }

            // Shuffles from the end: each pass swaps position p with a uniformly chosen index in
            // 0..p and then shrinks p, so every ordering is equally likely; the final pass swaps
            // index 0 with itself.
            int p = total - 1;
            for (var i = 0; i < total; i++)
            {
                int s = Random.Range(0, p + 1);
                (sequenceList[s], sequenceList[p]) = (sequenceList[p], sequenceList[s]);
                p--;
            }

            // Removing from the tail keeps the first n shuffled indices: total 5 and n 2 removes
            // three; when total is at most n, all indices are kept.
            if (total > n)
            {
                for (int i = 0; i < (total - n); i++)
                {
                    sequenceList.RemoveAt(sequenceList.Count - 1);
                }
            }
        }
    }
}
