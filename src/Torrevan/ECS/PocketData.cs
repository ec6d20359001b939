/*
 * Represents one bag pocket for a single item type, with its items in a BagItemData buffer on
 * bagItemBufferEntity. Every operation fetches that buffer through an EntityManager or a system,
 * then hands it to a DynamicBuffer overload that scans linearly and matches entries with
 * IsSameInPocket. Adding merges into an existing entry or appends a new one. Removing lowers a
 * count without deleting the entry. Reading returns the stored entry or a zero-count probe, and
 * setting changes only the level.
 */
using Unity.Mathematics;
using UnityEngine;
using Unity.Entities;
using Torrevan.Data.Enum;
using UnityEngine.Scripting;
using Fenleno.Data;

namespace Torrevan.ECS
{
    public struct PocketData : IBufferElementData
    {
        /// <summary>
        ///     元素类型是 BagItemData
        /// </summary>
        public Entity bagItemBufferEntity;

        /// <summary>
        /// The pocket's own type; lookups build their probe with it rather than with the caller's
        /// item type.
        /// </summary>
        public ItemType itemType;

        /// <summary>
        ///     修改之前不存在的物品时会生成新的值，因此DynamicBuffer长度会动态修改
        /// </summary>
        /// <param name="entityManager"></param>
        /// <param name="bagItemData"></param>
        /// <returns>返回bagItemData的最新值</returns>
        public BagItemData AddBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            var buffer = entityManager.GetBuffer<BagItemData>(bagItemBufferEntity);
            return AddBagItemData(buffer, bagItemData);
        }

        public BagItemData AddBagItemData(SystemBase system, BagItemData bagItemData)
        {
            var buffer = system.GetBuffer<BagItemData>(bagItemBufferEntity);
            return AddBagItemData(buffer, bagItemData);
        }

        public BagItemData AddBagItemData(DynamicBuffer<BagItemData> buffer, BagItemData bagItemData)
        {
            // Normalizes before matching so stored and probed values agree: Cards get level at
            // least 1 and rarity at least 0, Buffs get level at least 1, and other types pass
            // unchanged.
            switch (bagItemData.itemType)
            {
                case ItemType.Card:
                {
                    if (bagItemData.level <= 0)
                        bagItemData.level = 1;
                    if (bagItemData.rarity < 0)
                        bagItemData.rarity = 0;
                    break;
                }
                case ItemType.Buff:
                    if (bagItemData.level <= 0)
                        bagItemData.level = 1;
                    break;
            }

            // 列表里根据描述查找是否存在，存在则更新
            for (var i = 0; i < buffer.Length; i++)
            {
                var newItemData = buffer[i];
                if (newItemData.IsSameInPocket(bagItemData))
                {
                    // Counts add, and only Cards also take the higher level: a stored count of 2
                    // at level 3 plus a count of 1 at level 5 becomes count 3 at level 5.
                    newItemData.count += bagItemData.count;
                    if (newItemData.itemType == ItemType.Card && newItemData.level < bagItemData.level)
                    {
                        newItemData.level = bagItemData.level;
                    }

                    // newItemData is a copy, so it must be assigned back for the buffer to change.
                    buffer[i] = newItemData;
                    return newItemData;
                }
            }

            // 不存在则新加一个
            buffer.Add(bagItemData);
            // Appended with the normalized level and rarity; the returned struct is a copy, so
            // later edits to it do not reach the buffer.
            return bagItemData;
        }

        public void RemoveBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            var buffer = entityManager.GetBuffer<BagItemData>(bagItemBufferEntity);
            RemoveBagItemData(buffer, bagItemData);
        }

        public void RemoveBagItemData(SystemBase systemBase, BagItemData bagItemData)
        {
            var buffer = systemBase.GetBuffer<BagItemData>(bagItemBufferEntity);
            RemoveBagItemData(buffer, bagItemData);
        }

        public void RemoveBagItemData(DynamicBuffer<BagItemData> buffer, BagItemData bagItemData)
        {
            // 检出指定物品类型的数据
            for (var i = 0; i < buffer.Length; i++)
            {
                var newItemData = buffer[i];
                if (newItemData.IsSameInPocket(bagItemData))
                {
                    // Only the first match is reduced, clamped at zero: count 3 minus 5 leaves 0,
                    // and the entry stays in the buffer. With no match, nothing changes.
                    newItemData.count = BigNumber.Max(0, newItemData.count - bagItemData.count);
                    buffer[i] = newItemData; // 将值改变记录到buffer中
                    break;
                }
            }
        }

        /// <summary>
        /// 获得物品信息，如果不存在则返回空对象
        /// </summary>
        public BagItemData GetBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            var buffer = entityManager.GetBuffer<BagItemData>(bagItemBufferEntity);
            // Uses the argument's id and rarity but ignores its itemType and count.
            return GetBagItemData(buffer, bagItemData.id, bagItemData.rarity);
        }

        public BagItemData GetBagItemData(SystemBase system, BagItemData bagItemData)
        {
            var buffer = system.GetBuffer<BagItemData>(bagItemBufferEntity);
            return GetBagItemData(buffer, bagItemData.id, bagItemData.rarity);
        }

        /// <summary>
        /// 获得物品信息，如果不存在则返回空对象
        /// </summary>
        public BagItemData GetBagItemData(EntityManager entityManager, int itemId, int rarity)
        {
            var buffer = entityManager.GetBuffer<BagItemData>(bagItemBufferEntity);
            return GetBagItemData(buffer, itemId, rarity);
        }

        public BagItemData GetBagItemData(SystemBase system, int itemId, int rarity)
        {
            var buffer = system.GetBuffer<BagItemData>(bagItemBufferEntity);
            return GetBagItemData(buffer, itemId, rarity);
        }

        public BagItemData GetBagItemData(DynamicBuffer<BagItemData> buffer, int itemId, int rarity)
        {
            // The probe doubles as the not-found result: it has count 0 and is never added to the
            // buffer.
            var empty = new BagItemData
                { itemType = itemType, id = itemId, count = 0, rarity = rarity};

            // 列表里根据描述查找是否存在，存在则返回
            foreach (var bagItemData in buffer)
            {
                if (bagItemData.IsSameInPocket(empty)) return bagItemData;
            }

            // 不存在则返回一个空对象
            return empty;
        }

        public void SetBagItemData(SystemBase systemBase, BagItemData bagItemData)
        {
            var buffer = systemBase.GetBuffer<BagItemData>(bagItemBufferEntity);
            SetBagItemData(buffer, bagItemData);
        }

        public void SetBagItemData(DynamicBuffer<BagItemData> buffer, BagItemData bagItemData)
        {
            // 列表里根据描述查找是否存在，存在则更新
            for (var i = 0; i < buffer.Length; i++)
            {
                var newItemData = buffer[i];
                if (newItemData.IsSameInPocket(bagItemData))
                {
                    // Only level is copied; count stays as it is, and an item not already stored
                    // is not added.
                    newItemData.level = bagItemData.level;
                    buffer[i] = newItemData;
                    break;
                }
            }
        }
    }
}
