/*
 * Opens the front chest in the OpenChestData buffer: it loads the matching chest prefab, reveals
 * the bag rewards through PanelShowBagItems and plays the chest animation. Init builds the asset
 * path from the chest's entityID and loads it asynchronously, and all display work happens in the
 * load callback. Each click on SingleGoodsBtClick advances PanelShowBagItems and updates the
 * remaining count, replaying the chest's second open state. Close pops the front buffer entry,
 * destroys the chest instance and recycles the item views, so the next Init opens the following
 * chest.
 */
using Unity.Entities;
using UnityEngine;
using Fenleno.Utils;
using Fenleno.Audio;
using Torrevan.Display;
using Torrevan.ECS;
using Torrevan.Audio;

using System.Collections.Generic;
using Torrevan.Data.Enum;


namespace Torrevan.UI
{
    public class PanelOpenChest : PanelBase
    {
        public PanelShowBagItems panelShowBagItems;
        public GameObject goodsCountNode;

        public UnityEngine.UI.Text goodsCountText;

        RewardDisplayer chestDisplayer;

        public Transform chestNode;

        public float delay;

        public void Init()
        {
            goodsCountNode.SetActive(false);
            
            var entity = TorrevanWorld.singletonEntity;
            var openChestDataList = TorrevanWorld.entityManager.GetBuffer<OpenChestData>(entity);

            const string path = "ThemeMain/Reward/P_ChestOpen_0";
            // Example: an entityID of 3 gives "ThemeMain/Reward/P_ChestOpen_01.prefab". The buffer
            // must hold at least one entry.
            string assetName = path + (openChestDataList[0].entityID - 2) + ".prefab";
            
            ResMgr.Instance.LoadAsync<GameObject>(assetName, (GameObject asset, string errorMsg, object param) =>
            {
                // When the asset fails to load, nothing is shown and the count node stays hidden.
                if (asset)
                {
                    //背包中奖励
                    var bagItemDataList = TorrevanWorld.entityManager.GetBuffer<BagItemData>(entity);
                    List<BagItemData> datas = new List<BagItemData>(bagItemDataList.Length);
                    foreach (var data in bagItemDataList)
                        datas.Add(data);

                    panelShowBagItems.Init(datas, ItemCard.Usage.Reward);
                    // The count leaves out the card revealed first. For example, 4 goods show "3".
                    goodsCountText.text = (panelShowBagItems.goodsCount - 1).ToString();
                    goodsCountNode.SetActive(true);

                    //显示宝箱动画
                    chestDisplayer = GameObject.Instantiate(asset).GetComponent<RewardDisplayer>();
                    chestDisplayer.transform.SetParent(chestNode);
                    chestDisplayer.CachedTransform.localEulerAngles = Vector3.zero;
                    chestDisplayer.CachedTransform.localScale = new Vector3(1, 1, 1);
                    // The whole chest hierarchy is moved to the "Chest" layer.
                    Tool.ChangeLayerRecursively(chestDisplayer.CachedTransform, LayerMask.NameToLayer("Chest"));
                    chestDisplayer.CachedTransform.localPosition = new Vector3(0, 0, 0);
                    // The animator is optional. Without one, the chest appears without the open
                    // animation or sound.
                    if (chestDisplayer.animator)
                    {
                        chestDisplayer.animator.enabled = true;
                        chestDisplayer.animator.Play(0, -1, 0);
                        chestDisplayer.animator.Update(0);
                        AudioMgr.Instance.PlaySound(AudioID.OPEN_CHEST);
                    }
                }
            });
        }

        public void SingleGoodsBtClick()
        {
            // NextStep returns true only after it has closed the item panel itself, and this panel
            // then closes too.
            if (panelShowBagItems.NextStep())
            {
                Close(true);
            }
            else if (!panelShowBagItems.isShowFinish)
            {
                // The button stays hidden until NextStepBtActiveDelay turns it back on after delay
                // seconds.
                panelShowBagItems.nextStepBtn.SetActive(false);
                // Remaining count, e.g. 4 goods with the second card now showing gives 4 - 2 = 2.
                goodsCountText.text = (panelShowBagItems.goodsCount - panelShowBagItems.singleGoodsCount).ToString();
                if (chestDisplayer.animator)
                {
                    chestDisplayer.animator.Play("AM_Chest_01_Open2", -1, 0f);
                }
                Invoke(nameof(NextStepBtActiveDelay), delay);
            }
        }

        public void NextStepBtActiveDelay()
        {
            panelShowBagItems.nextStepBtn.SetActive(true);
        }

        public override void Close(bool isAnim)
        {
            var entity = TorrevanWorld.singletonEntity;
            var openChestDataList = TorrevanWorld.entityManager.GetBuffer<OpenChestData>(entity);
            // Pops the chest this panel opened, which is the same front entry Init used.
            openChestDataList.RemoveAt(0);
            
            if (chestDisplayer)
            {
                Object.Destroy(chestDisplayer.gameObject);
            }
            chestDisplayer = null;
            // Item views go back into the pool for later reuse.
            panelShowBagItems.RecycleAllItems();
            base.Close(isAnim);
        }
    }
}
