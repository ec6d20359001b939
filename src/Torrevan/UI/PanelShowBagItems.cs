/*
 * Reveals a list of bag items one card at a time and can end with all of them shown together,
 * reusing item views from a pool keyed by each item's custom hash. Init recycles the previous
 * views and builds or reuses a hidden view under singleGoodsParent for each displayable item. It
 * then schedules ShowCardFirst and the next-step button. Each NextStep moves the displayed card
 * (child 0) to showGoodsParent and reveals the next one. After the last card it either calls
 * ShowAllGoods once or closes the panel. RecycleAllItems hands every busy view back to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using Torrevan.Data.Config;
using Fenleno.Utils;
using Fenleno.Audio;
using Torrevan.Data.Enum;
using Torrevan.Audio;

namespace Torrevan.UI
{

    public class PanelShowBagItems : PanelBase
    {
        public ItemTechPoints itemTechPoints;
        public ItemCard itemCard;

        public Transform poolParent;
        public Transform singleGoodsParent;
        public Transform showGoodsParent;




        /// <summary>
        /// Number of cards revealed so far. It starts at 1 because ShowCardFirst reveals the first
        /// card.
        /// </summary>
        public int singleGoodsCount;
        /// <summary>
        /// Counts only items that got a view, not every entry in the input list.
        /// </summary>
        public int goodsCount;
        [HideInInspector]
        public bool isShowFinish;
        /// <summary>
        /// When set, the last NextStep shows all cards together instead of closing.
        /// </summary>
        public bool isShowAllBagItemAtEnd;
        public GameObject nextStepBtn;

        public float delay;

        /// <summary>
        /// Every view handed out since the last recycle, whether new or reused.
        /// </summary>
        private readonly List<ItemBagItem> busyItems = new List<ItemBagItem>();
        /// <summary>
        /// Free views grouped by GetCustomHashCode, so a view is reused only for data with the same
        /// hash.
        /// </summary>
        private readonly Dictionary<int, List<ItemBagItem>> pool = new Dictionary<int, List<ItemBagItem>>();

        public bool isShowNumText;




        ItemCard.Usage usage;
        public void Init(List<BagItemData> bagItemDataList, object param)
        {
            // param must be a boxed ItemCard.Usage, otherwise the cast throws
            // InvalidCastException.
            usage = (ItemCard.Usage)param;
            
            singleGoodsCount = 1;
            goodsCount = 0;
            isShowFinish = false;

            // Previous views are returned before new ones are taken, so the pool can supply them
            // again in this same call.
            RecycleAllItems();
            nextStepBtn.SetActive(false);

            showGoodsParent.gameObject.SetActive(false);
            singleGoodsParent.gameObject.SetActive(true);


            var length = bagItemDataList.Count;
            for (int i = 0; i < length; i++)
            {
                BagItemData data = bagItemDataList[i];
                // Null for item types that have no view, and such items are skipped.
                ItemBagItem item = GetItemFromPool(data);

                if (item)
                {
                    // Only the items that have a display are counted and stepped through.
                    goodsCount++;
                    var itemTran = item.transform;
                    itemTran.SetParent(singleGoodsParent);
                    itemTran.localPosition = Vector3.zero;
                    itemTran.localScale = Vector3.one;
                    // Unlock usage gets the Unlock animation, and every other usage gets
                    // ShowSingle.
                    item.anim = usage == ItemCard.Usage.Unlock ? ItemBagItem.Anim.Unlock : ItemBagItem.Anim.ShowSingle;
                    item.Init(bagItemDataList[i], param);
                    item.numText.gameObject.SetActive(isShowNumText);

                    // Each view stays hidden until ShowCardFirst or NextStep activates it.
                    item.gameObject.SetActive(false);
                }
            }

            // Example: with a delay of 0.5, the first card appears at 0.5 s and the button at 0.75
            // s.
            Invoke(nameof(ShowCardFirst), delay);
            Invoke(nameof(NextStepBtActiveDelay), delay + 0.25f);
        }



        /// <summary>
        /// 回收背包物品
        /// </summary>
        public void RecycleAllItems()
        {
            // FreeItem does not touch busyItems, so the list is cleared once after the loop.
            int length = busyItems.Count;
            for (int i = 0; i < length; i++)
            {
                FreeItem(busyItems[i]);
            }
            busyItems.Clear();
        }

        private ItemBagItem GetItemFromPool(BagItemData bagItemData)
        {
            ItemBagItem item = null;
            if (pool.TryGetValue(bagItemData.GetCustomHashCode(), out var itemList) && itemList.Count > 0)
            {
                // The most recently freed view for this hash is taken from the end of the list.
                item = itemList[itemList.Count - 1];
                itemList.RemoveAt(itemList.Count - 1);
            }
            else
            {
                // New views are created only for tech-point currency and for cards.
                switch (bagItemData.itemType)
                {
                    
                    case ItemType.Currency:
                        switch (bagItemData.id)
                        {
                            case ItemID.CURRENCY_TECH:
                                item = Instantiate(itemTechPoints);
                                break;
                        }

                        break;

                    case ItemType.Card:
                        item = Instantiate(itemCard);
                        break;
                }
            }

            if (item)
            {
                busyItems.Add(item);
            }

            return item;
        }

        private void FreeItem(ItemBagItem item)
        {
            item.transform.SetParent(poolParent);
            // The key comes from the view's current bagItemData, so the view goes back to the list
            // for the data it last displayed.
            if (!pool.TryGetValue(item.bagItemData.GetCustomHashCode(), out var itemList))
            {
                itemList = new List<ItemBagItem>();
                pool.Add(item.bagItemData.GetCustomHashCode(), itemList);
            }

            itemList.Add(item);
        }

        void ShowCardFirst()
        {
            // With no displayable items, nothing is shown and no sound plays.
            if (singleGoodsParent.childCount > 0)
            {
                singleGoodsParent.GetChild(0).gameObject.SetActive(true);
                if (usage != ItemCard.Usage.Unlock)
                {
                    AudioMgr.Instance.PlaySound(AudioID.GET_CHEST_REWARD);
                }
            }
        }

        public void NextStepBtActiveDelay()
        {
            nextStepBtn.SetActive(true);
        }

        public bool NextStep()
        {
            // Example: with goodsCount 3, the first two calls reveal cards 2 and 3, and the third
            // call reaches the else branch.
            if (singleGoodsCount < goodsCount)
            {
                // Once the displayed card is moved out, the next hidden card becomes child 0.
                singleGoodsParent.GetChild(0).SetParent(showGoodsParent);
                singleGoodsCount++;
                singleGoodsParent.GetChild(0).gameObject.SetActive(true);
                if (usage != ItemCard.Usage.Unlock)
                {
                    AudioMgr.Instance.PlaySound(AudioID.GET_CHEST_REWARD);
                }
            }
            else
            {
                //单个展示过后，显示全部卡牌
                if (!isShowFinish && isShowAllBagItemAtEnd)
                {
                    ShowAllGoods();
                    return false;
                }

                // Closes this item panel and returns true so the caller can close as well.
                Close(true);
                return true;
            }

            return false;
        }

        void ShowAllGoods()
        {
            isShowFinish = true;
            singleGoodsParent.gameObject.SetActive(false);

            // Moves every remaining card, including the last one revealed, into the shared parent.
            while (singleGoodsParent.childCount != 0 )
            {
                singleGoodsParent.GetChild(0).SetParent(showGoodsParent);
            }

            for (int j = 0; j < showGoodsParent.childCount; j++)
            {
                var t = showGoodsParent.GetChild(j);
                // Each card is reset to 60% scale and a zero local position, and given the ShowAll
                // animation.
                t.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                t.localPosition = Vector3.zero;

                var item = t.GetComponent<ItemBagItem>();
                if (item)
                {
                    item.anim = ItemBagItem.Anim.ShowAll;
                }
            }

            showGoodsParent.gameObject.SetActive(true);

        }
    }
}
