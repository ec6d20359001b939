/*
 * Keeps a player's bag. Three currency totals sit on this component, and every other item sits in
 * a per-type pocket, each pointing to its own BagItemData buffer. Add and remove first offer an
 * item to the currency path, which clamps the total at zero, marks isCurrencyDirty and writes this
 * struct back to bagEntity. Anything that path rejects goes to the pocket for its type. Adds and
 * level sets are also mirrored into the NewAdded pocket. Each operation has an EntityManager
 * overload and a TorrevanSystem overload, which differ only in how buffers are fetched and the
 * component is written.
 */
using Fenleno.Data;
using Unity.Entities;
using Torrevan.Data.Enum;
using UnityEngine.Scripting;

namespace Torrevan.ECS
{
    public struct BagData : IComponentData
    {
        /// <summary>
        /// Entity carrying this component; currency changes are written back to it because the
        /// struct itself is a copy.
        /// </summary>
        public Entity bagEntity;
        /// <summary>
        /// Entity whose PocketData buffer holds one pocket per ItemType, at the index equal to the
        /// enum value.
        /// </summary>
        public Entity pocketBufferEntity;

        /// <summary>
        /// The currency totals are kept at or above zero by ModifyCurrencyBagItemData and are never
        /// stored in a pocket.
        /// </summary>
        public BigNumber gold;
        public BigNumber techPoint;

        public BigNumber diamond;

        /// <summary>
        /// Set whenever a known currency changes; nothing in this struct clears it.
        /// </summary>
        public bool isCurrencyDirty;

        /// <summary>
        ///     获取背包里包含背包物品信息的buffer
        /// </summary>
        public PocketData GetPocketData(EntityManager entityManager, ItemType itemType)
        {
            var buffer = entityManager.GetBuffer<PocketData>(pocketBufferEntity);
            return GetPocketData(buffer, itemType);
        }

        public PocketData GetPocketData(TorrevanSystem system, ItemType itemType)
        {
            var buffer = system.GetBuffer<PocketData>(pocketBufferEntity);
            return GetPocketData(buffer, itemType);
        }

        public PocketData GetPocketData(DynamicBuffer<PocketData> buffer, ItemType itemType)
        {
            // Indexes by the enum value, so the pocket buffer must hold an entry for every
            // ItemType used, ordered to match the enum, including NewAdded.
            return buffer[(int) itemType];
        }

        /// <summary>
        /// Only Currency items with a known ItemID currency id are applied. For example, gold 50 plus
        /// a delta of -80 gives 0. Any other type returns false, so the caller falls through to the
        /// pocket path.
        /// </summary>
        private bool ModifyCurrencyBagItemData(BagItemData bagItemData, BigNumber deltaCount)
        {
            if (bagItemData.itemType != ItemType.Currency)
                return false;
            switch (bagItemData.id)
            {
                case ItemID.CURRENCY_GOLD:
                    gold = BigNumber.Max(0, gold + deltaCount);
                    break;
                case ItemID.CURRENCY_TECH:
                    techPoint = BigNumber.Max(0, techPoint + deltaCount);
                    break;
                case ItemID.CURRENCY_DIAMOND:
                    diamond = BigNumber.Max(0, diamond + deltaCount);
                    break;
                // A Currency item with an unlisted id logs an error and returns false, so the
                // caller stores it in the Currency pocket instead.
                default:
                    UnityEngine.Debug.LogError("AddCurrencyBagItemData fail, bagItemData:" + bagItemData);
                    return false;
            }

            isCurrencyDirty = true;
            return true;
        }

        /// <summary>
        ///     可修改的bagItemData对象，可通过返回值获得最新值
        /// </summary>
        public BagItemData AddBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            // Currencies never reach a pocket, and the caller receives default rather than the new
            // total.
            if (AddCurrencyBagItemData(entityManager, bagItemData))
                return default;

            // The returned value comes from the typed pocket; the copy added to the NewAdded
            // pocket does not affect it.
            var result = GetPocketData(entityManager, bagItemData.itemType)
                .AddBagItemData(entityManager, bagItemData);
            // 同步到新增口袋
            GetPocketData(entityManager, ItemType.NewAdded)
                .AddBagItemData(entityManager, bagItemData);
            return result;
        }

        /// <summary>
        ///     可修改的bagItemData对象，可通过返回值获得最新值
        /// </summary>
        public BagItemData AddBagItemData(TorrevanSystem system, BagItemData bagItemData)
        {
            if (AddCurrencyBagItemData(system, bagItemData))
                return default;
            var result = GetPocketData(system, bagItemData.itemType)
                .AddBagItemData(system, bagItemData);
            // 同步到新增口袋
            GetPocketData(system, ItemType.NewAdded)
                .AddBagItemData(system, bagItemData);
            return result;
        }

        /// <summary>
        /// Applies the item's count as a positive delta. Only if a known currency took it is the
        /// updated struct stored on bagEntity; without that write the change would stay in this
        /// copy alone.
        /// </summary>
        public bool AddCurrencyBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            if (ModifyCurrencyBagItemData(bagItemData, bagItemData.count))
            {
                entityManager.SetComponentData(bagEntity, this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the EntityManager overload, but writes back through the system.
        /// </summary>
        public bool AddCurrencyBagItemData(TorrevanSystem system, BagItemData bagItemData)
        {
            if (ModifyCurrencyBagItemData(bagItemData, bagItemData.count))
            {
                system.SetComponentPublic(bagEntity, this);
                return true;
            }

            return false;
        }

        public void AddBagItemData(EntityManager entityManager, string bagItemDataString)
        {
            try
            {
                // Each ';'-separated segment is converted and added in order, so when a later
                // segment fails the earlier ones stay applied.
                if (bagItemDataString.Contains(";"))
                {
                    var bagItemDataStrings = bagItemDataString.Split(';');
                    for (var i = 0; i < bagItemDataStrings.Length; i++)
                        AddBagItemData(entityManager, (BagItemData) bagItemDataStrings[i]);
                }
                else
                {
                    AddBagItemData(entityManager, (BagItemData) bagItemDataString);
                }
            }
            catch (System.Exception exception)
            {
                // Any failure, whether in conversion or in the add itself, becomes an
                // ArgumentException whose message holds the input and the original exception text;
                // the original is not set as InnerException.
                throw new System.ArgumentException(
                    $"BagData.AddBagItemData fail, bagItemDataString:{bagItemDataString}\nexception:{exception}");
            }
        }

        public void AddBagItemData(TorrevanSystem system, string bagItemDataString)
        {
            try
            {
                if (bagItemDataString.Contains(";"))
                {
                    var bagItemDataStrings = bagItemDataString.Split(';');
                    for (var i = 0; i < bagItemDataStrings.Length; i++)
                        AddBagItemData(system, (BagItemData) bagItemDataStrings[i]);
                }
                else
                {
                    AddBagItemData(system, (BagItemData) bagItemDataString);
                }
            }
            catch (System.Exception exception)
            {
                throw new System.ArgumentException(
                    $"BagData.AddBagItemData fail, bagItemDataString:{bagItemDataString}\nexception:{exception}");
            }
        }

        /// <summary>
        /// Removal touches only the currency totals or the item's own pocket; the NewAdded pocket
        /// is left unchanged.
        /// </summary>
        public void RemoveBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            if (RemoveCurrencyBagItemData(entityManager, bagItemData))
                return;

            GetPocketData(entityManager, bagItemData.itemType).RemoveBagItemData(entityManager, bagItemData);
        }

        public void RemoveBagItemData(TorrevanSystem system, BagItemData bagItemData)
        {
            if (RemoveCurrencyBagItemData(system, bagItemData))
                return;

            GetPocketData(system, bagItemData.itemType).RemoveBagItemData(system, bagItemData);
        }

        public bool RemoveCurrencyBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            // The count is negated so the shared clamp applies; for example, diamond 20 minus a
            // count of 5 leaves 15.
            if (ModifyCurrencyBagItemData(bagItemData, -bagItemData.count))
            {
                entityManager.SetComponentData(bagEntity, this);
                return true;
            }

            return false;
        }

        public bool RemoveCurrencyBagItemData(TorrevanSystem system, BagItemData bagItemData)
        {
            if (ModifyCurrencyBagItemData(bagItemData, -bagItemData.count))
            {
                system.SetComponentPublic(bagEntity, this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same splitting and wrapping rules as the string add, routed to removal.
        /// </summary>
        public void RemoveBagItemData(EntityManager entityManager, string bagItemDataString)
        {
            try
            {
                if (bagItemDataString.Contains(";"))
                {
                    var bagItemDataStrings = bagItemDataString.Split(';');
                    for (var i = 0; i < bagItemDataStrings.Length; i++)
                        RemoveBagItemData(entityManager, (BagItemData) bagItemDataStrings[i]);
                }
                else
                {
                    RemoveBagItemData(entityManager, (BagItemData) bagItemDataString);
                }
            }
            catch (System.Exception exception)
            {
                throw new System.ArgumentException(
                    $"BagData.RemoveBagItemData fail, bagItemDataString:{bagItemDataString}\nexception:{exception}");
            }
        }

        public BagItemData GetBagItemData(EntityManager entityManager, BagItemData bagItemData)
        {
            // Only itemType, id and rarity are used for the lookup; count is ignored. Currency
            // items are looked up in the Currency pocket, not in the gold, techPoint or diamond
            // totals.
            return GetBagItemData(entityManager, bagItemData.itemType,
                bagItemData.id, bagItemData.rarity);
        }

        public BagItemData GetBagItemData(TorrevanSystem system, BagItemData bagItemData)
        {
            return GetBagItemData(system, bagItemData.itemType, bagItemData.id, bagItemData.rarity);
        }

        /// <summary>
        /// rarity is passed to the pocket unchanged, and the pocket's matching rule decides how it
        /// is compared.
        /// </summary>
        public BagItemData GetBagItemData(EntityManager entityManager, ItemType itemType, int itemId,
            int rarity = -1)
        {
            return GetPocketData(entityManager, itemType).GetBagItemData(entityManager, itemId, rarity);
        }

        public BagItemData GetBagItemData(TorrevanSystem system, ItemType itemType, int itemId,
            int rarity = -1)
        {
            return GetPocketData(system, itemType).GetBagItemData(system, itemId, rarity);
        }

        /// <summary>
        /// In the typed pocket only the stored level changes, and an absent item is not added. The
        /// NewAdded pocket receives the item through Add, so its count is summed in. No currency
        /// check runs here.
        /// </summary>
        public void SetBagItemData(TorrevanSystem system, BagItemData bagItemData)
        {
            GetPocketData(system, bagItemData.itemType).SetBagItemData(system, bagItemData);
            // 同步到新增口袋
            GetPocketData(system, ItemType.NewAdded)
                .AddBagItemData(system, bagItemData);
        }
    }
}
