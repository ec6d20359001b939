/*
 * Pools the canvas effects for currency pickups (GoldAnimItem) and building gold multipliers
 * (ItemBuildingAdvanceGoldMultiple). A request with a world position is first converted to canvas
 * space. Each request then reuses the first idle item in its list. If none is idle, it fetches a
 * new displayer from the active world's entity controller, parents it under this object and
 * appends it to the list. Items set themselves back to Idle when their own timers finish, which is
 * what makes them reusable by later requests.
 */
using System.Collections.Generic;
using DG.Tweening;
using Torrevan.Audio;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class GoldAnim : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Only the first GoldAnim to wake is stored here; later instances leave it unchanged.
        /// </summary>
        private static GoldAnim instance;
        public static GoldAnim Instance
        {
            get
            {
                return instance;
            }
        }

        public UnityEngine.Transform goldImage;
        public UnityEngine.Transform techImage;
        public UnityEngine.Transform diamondImage;
        
        /// <summary>
        /// Pool of currency animation items; it only grows, since nothing removes entries, and an
        /// entry is reused once its state returns to Idle.
        /// </summary>
        public List<GoldAnimItem> goldAnimItems = new List<GoldAnimItem>();
        public List<ItemBuildingAdvanceGoldMultiple> itemBuildingAdvanceGoldMultiples = new List<ItemBuildingAdvanceGoldMultiple>();

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        public void PlayGoldAnim(UnityEngine.Vector3 worldPosition, GoldAnimData goldAnimData)
        {
            // Converts with a null camera, while PanelAFKReward converts its button positions with
            // the canvas camera before calling the UI-position overload directly.
            UnityEngine.Vector3 uiPosition = Singleton<UIMgr>.Instance.ConvertWorldToCanvasPosition(worldPosition, null);
            PlayGoldAnimWithUIPosition(uiPosition, goldAnimData);
        }

        public void PlayGoldAnimWithUIPosition(UnityEngine.Vector3 uiPosition, GoldAnimData goldAnimData)
        {
            GoldAnimItem goldAnimItem = null;
            bool hasFindIdle = false;
            // Linear search; the first idle item wins, so low indices are reused most.
            for (int i = 0; i < goldAnimItems.Count; i++)
            {
                if (goldAnimItems[i].state == GoldAnimItem.State.Idle)
                {
                    goldAnimItem = goldAnimItems[i];
                    hasFindIdle = true;
                    break;
                }
            }
            // When every pooled item is busy, the pool grows by one new displayer.
            if (!hasFindIdle)
            {
                goldAnimItem = (GoldAnimItem)TorrevanWorld.ActiveWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_GOLD_ANIM_ITEM);
                goldAnimItem.transform.SetParent(transform);
                goldAnimItems.Add(goldAnimItem);
            }

            if (goldAnimItem != null)
            {
                goldAnimItem.transform.localPosition = uiPosition;
                // Gold, tech and diamond each fly to their own target icon and borrow its sprite;
                // for any other itemID Init is not called, so the item keeps the target and
                // sprites from its previous use.
                switch (goldAnimData.itemID)
                {
                    case ItemID.CURRENCY_GOLD:
                        goldAnimItem.Init(goldImage, goldImage.GetComponent<UnityEngine.UI.Image>().sprite);
                        break;
                    case ItemID.CURRENCY_TECH:
                        goldAnimItem.Init(techImage, techImage.GetComponent<UnityEngine.UI.Image>().sprite);
                        break;
                    case ItemID.CURRENCY_DIAMOND:
                        goldAnimItem.Init(diamondImage, diamondImage.GetComponent<UnityEngine.UI.Image>().sprite);
                        break;
                }
                goldAnimItem.gameObject.SetActive(true);
                goldAnimItem.state = GoldAnimItem.State.Playing;
                goldAnimItem.PlayAnim(goldAnimData);
            }
        }
        
        public void PlayBuildingAdvanceGoldMultiple(UnityEngine.Vector3 worldPosition, BuildingAdvanceGoldMultipleData buildingAdvanceGoldMultipleData)
        {
            UnityEngine.Vector3 uiPosition = Singleton<UIMgr>.Instance.ConvertWorldToCanvasPosition(worldPosition, null);
            PlayBuildingAdvanceGoldMultipleWithUiPosition(uiPosition, buildingAdvanceGoldMultipleData);
        }

        /// <summary>
        /// Same reuse-or-grow pattern as the currency pool, but no per-item Init is needed before
        /// playing.
        /// </summary>
        public void PlayBuildingAdvanceGoldMultipleWithUiPosition(UnityEngine.Vector3 uiPosition, BuildingAdvanceGoldMultipleData buildingAdvanceGoldMultipleData)
        {
            ItemBuildingAdvanceGoldMultiple itemBuildingAdvanceGoldMultiple = null;
            bool hasFindIdle = false;
            for (int i = 0; i < itemBuildingAdvanceGoldMultiples.Count; i++)
            {
                if (itemBuildingAdvanceGoldMultiples[i].state == ItemBuildingAdvanceGoldMultiple.State.Idle)
                {
                    itemBuildingAdvanceGoldMultiple = itemBuildingAdvanceGoldMultiples[i];
                    hasFindIdle = true;
                    break;
                }
            }
            if (!hasFindIdle)
            {
                itemBuildingAdvanceGoldMultiple = (ItemBuildingAdvanceGoldMultiple)TorrevanWorld.ActiveWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_ADVANCE_GOLDMULTIPLE);
                itemBuildingAdvanceGoldMultiple.transform.SetParent(transform);
                itemBuildingAdvanceGoldMultiples.Add(itemBuildingAdvanceGoldMultiple);
            }
            
            if (itemBuildingAdvanceGoldMultiple != null)
            {
                itemBuildingAdvanceGoldMultiple.transform.localPosition = uiPosition;
                itemBuildingAdvanceGoldMultiple.gameObject.SetActive(true);
                itemBuildingAdvanceGoldMultiple.state = ItemBuildingAdvanceGoldMultiple.State.Playing;
                itemBuildingAdvanceGoldMultiple.PlayAnim(buildingAdvanceGoldMultipleData);
            }
        }
    }
}
