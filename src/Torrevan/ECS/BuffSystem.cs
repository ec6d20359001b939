/*
 * Keeps one running total per buff type in a BuffEffectData buffer on the singleton entity, fed by
 * buff items held in the Buff pocket. An owned card whose config names a buff contributes one buff
 * item, tracked under a card key in takingEffectCardBuffs. Init, and any update where the stage
 * state is InitFinish, rebuild everything: first buff items from the cards, then totals from the
 * items. Between rebuilds, MarkDirty queues cards whose level changed, and the next OnUpdate swaps
 * each card's old buff for one at the new level. AddBuff and RemoveBuff adjust the totals one
 * change at a time.
 */
using System;
using System.Collections.Generic;
using Torrevan.Data.Config;
using Unity.Entities;
using UnityEngine;
using ItemType = Torrevan.Data.Enum.ItemType;
using BuffType = Torrevan.Data.Enum.BuffType;
using BagItemData = Torrevan.Data.Enum.BagItemData;

namespace Torrevan.ECS
{
    /// <summary>
    /// Buff系统
    /// 1.Buff：倍率类叠加效果为 ^次数，数值类叠加效果为 ×次数
    /// 2.战术卡：拥有的战术卡对应的Buff生效，升级时替换为新等级的Buff
    /// </summary>
    public class BuffSystem : TorrevanSystem
    {
        /// <summary>
        /// Set lazily by GetBuffEffectDataBuffer. OnUpdate reads it directly, so Init must run
        /// first.
        /// </summary>
        Entity cachedSingleton;

        readonly List<BuffCfgData> cachedBuffCfgDataList = new List<BuffCfgData>();

        /// <summary>
        /// 当前生效的战术卡的Buff。key是 custom id + custom rarity，一一对应上buff
        /// </summary>
        readonly Dictionary<int, BagItemData> takingEffectCardBuffs = new Dictionary<int, BagItemData>();

        /// <summary>
        /// Card items waiting for OnUpdate to swap their buff. MarkDirty fills the set, and every
        /// update empties it.
        /// </summary>
        readonly HashSet<BagItemData> dirtyCardBagItems = new HashSet<BagItemData>();

        /// <summary>
        /// 注意：先加载配置
        /// </summary>
        public void Init()
        {
            var buffEffectDataBuffer = GetBuffEffectDataBuffer();
            // Adds one entry for each index from 0 to 3, in order, so an entry's position equals
            // its (int)BuffType. CalculateBuffEffect relies on this when it indexes the buffer.
            for (var i = 0; i < 4; i++)
            {
                var buffType = (BuffType) i;
                buffEffectDataBuffer.Add(new BuffEffectData
                {
                    buffType = buffType,
                    value = 0,
                    isDirty = false
                });
            }

            // Buff items are added without touching the totals; RecalculateBuffEffects then sums
            // them all.
            AddPersistentBuff();
            RecalculateBuffEffects();
        }

        protected override void OnUpdate()
        {
            var gameState = GetComponent<StageData>(cachedSingleton).State;
            if (gameState == StageData.StageState.InitFinish)
            {
                // A full rebuild: the Buff pocket and the totals are emptied, buff items are
                // recreated from the cards, and the totals are recomputed. Buffs that other
                // callers added through AddBuff are dropped as well.
                ClearBuffBagItems();
                ClearBuffEffects();
                AddPersistentBuff();
                RecalculateBuffEffects();
            }
            else
            {
                if (dirtyCardBagItems.Count > 0)
                {
                    foreach (var bagItem in dirtyCardBagItems)
                    {
                        var hashCode = GetCustomCardHashCode(bagItem);
                        var cardCfg = torrevanWorld.cfgData.GetCardCfgData(bagItem.id, bagItem.rarity);
                        if (cardCfg != null && cardCfg.buffId >= 0)
                        {
                            if (takingEffectCardBuffs.TryGetValue(hashCode, out var buffBag))
                            {
                                // 去除
                                buffBag.count = 1;
                                // count is forced to 1 so that RemoveBuff reverses exactly one
                                // stack of the old level's effect before the new level's buff is
                                // added.
                                RemoveBuff(buffBag);
                                // 加上新战术卡对应的Buff
                                var item = AddBuff(cardCfg.buffId, bagItem.level);
                                takingEffectCardBuffs[hashCode] = item;
                            }
                            else
                            {
                                var item = AddBuff(cardCfg.buffId, bagItem.level);
                                takingEffectCardBuffs.Add(hashCode, item);
                            }
                        }
                    }
                }
            }

            // Runs in both branches, so cards marked during an InitFinish update are covered by
            // the rebuild instead of being swapped afterwards.
            dirtyCardBagItems.Clear();
        }

        DynamicBuffer<BuffEffectData> GetBuffEffectDataBuffer()
        {
            if (cachedSingleton == Entity.Null)
            {
                cachedSingleton = GetSingletonEntity<SingletonTag>();
            }

            return GetBuffer<BuffEffectData>(cachedSingleton);
        }

        /// <summary>
        /// 添加持续的buff
        /// </summary>
        void AddPersistentBuff()
        {
            // The mapping is rebuilt from scratch so it holds only the cards owned now.
            takingEffectCardBuffs.Clear();

            // 拥有的卡牌
            var cardPocket = GetPocketData(ItemType.Card);
            var cardBagItems = GetBuffer<BagItemData>(cardPocket.bagItemBufferEntity);
            for (var i = 0; i < cardBagItems.Length; ++i)
            {
                var cardBagItem = cardBagItems[i];
                // 未拥有
                if (cardBagItem.count <= 0 && cardBagItem.level < 1)
                {
                    // An item is skipped only when its count is 0 or less and its level is below
                    // 1; a positive count or a level of at least 1 is enough to count it as owned.
                    continue;
                }

                var cardCfg = torrevanWorld.cfgData.GetCardCfgData(cardBagItem.id, cardBagItem.rarity);
                // 可用
                if (cardCfg != null && cardCfg.buffId >= 0)
                {
                    // Uses AddBuffBagItemData, not AddBuff, so the totals stay untouched here and
                    // the caller must recalculate afterwards.
                    var buffBag = AddBuffBagItemData(cardCfg.buffId, cardBagItem.level);
                    takingEffectCardBuffs.Add(GetCustomCardHashCode(cardBagItem), buffBag);
                }
            }
        }

        public void MarkDirty(BagItemData bagItemData)
        {
            if (bagItemData.itemType != ItemType.Card)
            {
                return;
            }

            // Fetches the bag's stored copy of the item, so the level compared below is the stored
            // one and not the caller's.
            bagItemData = GetSingleton<BagData>().GetBagItemData(this, bagItemData);
            var hashCode = GetCustomCardHashCode(bagItemData);
            // A card already in effect at the same level needs no swap. A new card or a changed
            // level is queued, and the set ignores a repeat of an equal item.
            if (takingEffectCardBuffs.TryGetValue(hashCode, out var buffBag) &&
                buffBag.level == bagItemData.level)
            {
                // 未升级
                return;
            }

            dirtyCardBagItems.Add(bagItemData);
        }

        public void AddBuffs(int[][] buffIdAndLevelArray)
        {
            // A null array adds nothing. Each inner array is read as buff id, then level; extra
            // elements are ignored, and shorter arrays are logged and skipped.
            var count = buffIdAndLevelArray?.Length ?? 0;
            for (var i = 0; i < count; ++i)
            {
                var buffIdAndLevel = buffIdAndLevelArray[i];
                if (buffIdAndLevel.Length >= 2)
                {
                    AddBuff(buffIdAndLevel[0], buffIdAndLevel[1]);
                }
                else
                {
                    Debug.LogError($"buffIdAndLevel.Length error: {buffIdAndLevel.Length}");
                }
            }
        }

        /// <summary>
        /// Adds one stack: it stores the buff item and applies a count of 1 to the matching total.
        /// Callers keep the returned item to pass to RemoveBuff later.
        /// </summary>
        public BagItemData AddBuff(int buffId, int level)
        {
            var buffEffectDataBuffer = GetBuffEffectDataBuffer();
            // 持久包去添加
            var buffBagItemData = AddBuffBagItemData(buffId, level);
            // 计算影响
            CalculateBuffEffect(buffId, level, 1,
                buffEffectDataBuffer);
            return buffBagItemData;
        }

        private BagItemData AddBuffBagItemData(int buffId, int level)
        {
            return AddBagItemData(new BagItemData
            {
                itemType = ItemType.Buff,
                id = buffId,
                count = 1,
                level = level
            });
        }

        /// <summary>
        /// Removes the item, then reverses its effect for as many stacks as its count.
        /// </summary>
        public void RemoveBuff(BagItemData buffBagItem)
        {
            RemoveBagItemData(buffBagItem);
            var buffEffectDataBuffer = GetBuffEffectDataBuffer();
            CalculateBuffEffect(buffBagItem.id, buffBagItem.level, -buffBagItem.count, buffEffectDataBuffer);
        }

        void CalculateBuffEffect(int buffId, int level, Fenleno.Data.BigNumber count, DynamicBuffer<BuffEffectData> buffer)
        {
            // A count of zero leaves the total unchanged and leaves isDirty unset.
            if (count == 0)
            {
                return;
            }

            var buffCfgData = torrevanWorld.cfgData.GetBuffCfgData(buffId);
            var bufferType = (int) buffCfgData.buffType;
            var buffEffectData = buffer[bufferType];
            // A removal is handled by making count positive and applying the opposite operation
            // below.
            var isSub = count < 0;
            if (isSub)
            {
                count = -count;
            }

            switch (buffCfgData.buffType)
            {
                case BuffType.BuyWorkerDiscount:
                {
                    // Discount buffs stack as a power: a param of 0.9 with count 2 gives 0.81.
                    var buffValue = buffCfgData.GetParamBigNumberValue(level);
                    if (count > 1)
                    {
                        // 幂次叠加
                        buffValue = Fenleno.Data.BigNumber.Pow(buffValue, count);
                    }

                    if (!isSub)
                    {
                        // A total of 0 means no discount yet, so the first stack sets the value
                        // instead of multiplying into zero. A removal divides only when the total
                        // is positive.
                        if (buffEffectData.value == 0)
                        {
                            buffEffectData.value = buffValue;
                        }
                        else
                        {
                            buffEffectData.value *= buffValue;
                        }
                    }
                    else
                    {
                        if (buffEffectData.value > 0)
                        {
                            buffEffectData.value /= buffValue;
                        }
                    }

                    break;
                }
                case BuffType.MineGold:
                case BuffType.BaseFieldSpawnWorkerTime:
                case BuffType.BuildingProduceGoldSpeed:
                {
                    // These types stack linearly and are negated for removal: a param of 5 with
                    // count 3 adds 15, and removing those stacks subtracts 15.
                    var buffValue = buffCfgData.GetParamBigNumberValue(level);
                    if (count > 1)
                    {
                        // 线性叠加
                        buffValue *= count;
                    }

                    buffValue *= isSub ? -1 : 1;
                    buffEffectData.value += buffValue;
                    break;
                }
                default:
                    // Any buff type outside the cases above throws instead of being ignored.
                    throw new ArgumentOutOfRangeException();
            }

            // isDirty marks the total as changed. The copy must be written back to the buffer for
            // the change to take effect.
            buffEffectData.isDirty = true;
            buffer[bufferType] = buffEffectData;
        }

        /// <summary>
        /// 清空影响
        /// </summary>
        public void ClearBuffEffects()
        {
            var buffEffectDataBuffer = GetBuffEffectDataBuffer();
            for (var i = 0; i < buffEffectDataBuffer.Length; ++i)
            {
                var buffEffectData = buffEffectDataBuffer[i];
                buffEffectData.Clear();
                buffEffectDataBuffer[i] = buffEffectData;
            }
        }

        void ClearBuffBagItems()
        {
            var pocketData = GetPocketData(ItemType.Buff);
            var buffBuffer = GetBuffer<BagItemData>(pocketData.bagItemBufferEntity);
            // Empties the whole Buff pocket, including items that do not come from cards.
            buffBuffer.Clear();
        }

        public void RecalculateBuffEffects()
        {
            // The totals are zeroed, then rebuilt from every stored buff item using its full
            // count.
            ClearBuffEffects();
            var buffEffectDataBuffer = GetBuffEffectDataBuffer();
            var buffPocketData = GetPocketData(ItemType.Buff);
            var buffBagItemDataBuffer = GetBuffer<BagItemData>(buffPocketData.bagItemBufferEntity);
            for (var i = 0; i < buffBagItemDataBuffer.Length; ++i)
            {
                var buffBagItemData = buffBagItemDataBuffer[i];
                CalculateBuffEffect(buffBagItemData.id, buffBagItemData.level, buffBagItemData.count,
                    buffEffectDataBuffer);
            }
        }

        int GetCustomCardHashCode(int id, int rarity)
        {
            // Builds the card key from id and rarity: id 12 with rarity 3 gives 1203. Keys stay
            // distinct only while rarity is between 0 and 99.
            return id * 100 + rarity;
        }

        int GetCustomCardHashCode(BagItemData bagItemData)
        {
            return GetCustomCardHashCode(bagItemData.id, bagItemData.rarity);
        }
    }
}
