/*
 * Builds the card collection screen. One ItemCard instance is created per card config, and each
 * refresh moves it under the found, not-found or locked container based on the player's bag data
 * and stage progress. Each container is then sized for a three-column grid, and the cards fade in
 * one after another. Init must run first because it fills the config list that the card instances
 * are paired with by index. LateUpdate re-sorts the cards whenever a manual card upgrade reports
 * success.
 */
using DG.Tweening;
using Torrevan.Data;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Utils;

// 卡牌面板
namespace Torrevan.UI
{
    public class PanelCards : PanelBase
    {
        public Transform content;
        public Text titleText;
        public Text cardEffectText;
        public Text foundText;
        public Text notFoundText;
        public Text lockedText;
        public Transform foundParent, notFoundParent, lockedParent;
        public Text foundNumText;
        public ItemCard itemCard;
        /// <summary>
        /// Card configs from the world config data; entry i here is paired with entry i of
        /// itemCardList.
        /// </summary>
        private List<CardCfgData> cardCfgDataList = new List<CardCfgData>();
        /// <summary>
        /// Card instances, created on the first refresh and reused afterwards; grouping them is
        /// done purely by reparenting.
        /// </summary>
        public List<ItemCard> itemCardList = new List<ItemCard>();
        /// <summary>
        /// Configs of the cards placed in the locked container, rebuilt from scratch on each
        /// RefreshCards.
        /// </summary>
        private List<CardCfgData> unlockCardCfgDatas = new List<CardCfgData>();
        public int offset;
        /// <summary>
        /// Duration of each card's fade tween.
        /// </summary>
        public float cardFadeAnimTime;
        /// <summary>
        /// Extra delay added per card so the fades start one after another.
        /// </summary>
        public float cardFadeWaitTime;
        public override void OnLanguageChange()
        {
            base.OnLanguageChange();
            titleText.text = TorrevanWorld.cfgData.GetTip(TipType.Cards);
            cardEffectText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsEffectDesc);
            foundText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsFound);
            notFoundText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsNotFound);
            lockedText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsLocked);
        }

        /// <summary>
        /// Must run before any refresh, because RefreshCards reads cardCfgDataList with the same
        /// index it uses for itemCardList.
        /// </summary>
        public void Init()
        {
            cardCfgDataList = TorrevanWorld.cfgData.cardCfgDataList;
            Refresh();
        }

        public void Refresh()
        {
            // Cards are reparented first so the child counts below reflect the current grouping.
            RefreshCards();

            // Resets the scroll content to its origin.
            content.localPosition = Vector3.zero;
            // Rows in a three-column grid: 7 cards give ceil(7/3) = 3 rows, so the height is 3 ×
            // card height × 0.7 (the scale set in RefreshCards) plus 2 gaps of 50. The same rule
            // is repeated for the found and not-found containers.
            var lockedCount = Mathf.CeilToInt(lockedParent.childCount / 3f);
            if (lockedCount != 0)
            {
                float lockedHeight = lockedCount * itemCard.bgImage.GetComponent<RectTransform>().sizeDelta.y * 0.7f + (lockedCount - 1) * 50;
                lockedParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, lockedHeight);
            }
            else
            {
                // An empty container collapses to zero height.
                lockedParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
            }

            var foundCount = Mathf.CeilToInt(foundParent.childCount / 3f);
            if (foundCount != 0)
            {
                float foundHeight = foundCount * itemCard.bgImage.GetComponent<RectTransform>().sizeDelta.y * 0.7f + (foundCount - 1) * 50;
                foundParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, foundHeight);
            }
            else
            {
                foundParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
            }

            var notFoundCount = Mathf.CeilToInt(notFoundParent.childCount / 3f);
            if (notFoundCount != 0)
            {
                float notFoundHeight = notFoundCount * itemCard.bgImage.GetComponent<RectTransform>().sizeDelta.y * 0.7f + (notFoundCount - 1) * 50;
                notFoundParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, notFoundHeight);
            }
            else
            {
                notFoundParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
            }
        }

        public void RefreshCards()
        {
            unlockCardCfgDatas.Clear();
            var bagData = TorrevanWorld.GetSingleton<BagData>();
            var stageData = TorrevanWorld.GetSingleton<StageData>();
            // Instances are created only once, one per config, so later refreshes reuse them.
            if (itemCardList.Count == 0)
            {
                for (var i = 0; i < cardCfgDataList.Count; i++)
                {
                    var itemInstance = Instantiate(itemCard);
                    itemCardList.Add(itemInstance);
                }
            }

            for (var i = 0; i < itemCardList.Count; i++)
            {
                // Looks up the bag entry matching this card's type, id and rarity.
                var cardData = bagData.GetBagItemData(TorrevanWorld.entityManager, new BagItemData
                {
                    itemType = cardCfgDataList[i].itemType,
                    id = cardCfgDataList[i].id,
                    rarity = cardCfgDataList[i].rarity
                });
                // A zero count with a level below 1 means the card was never obtained. It is then
                // locked if its stageStartShow stage is not yet unlocked, and otherwise shown as
                // not found.
                if (cardData.count == 0 && cardData.level < 1)
                {
                    if (!stageData.IsCardUnlocked(cardCfgDataList[i].stageStartShow))
                    {
                        unlockCardCfgDatas.Add(cardCfgDataList[i]);
                        // Locked cards are not initialised here; they get their data after the
                        // sort below.
                        itemCardList[i].transform.SetParent(lockedParent);
                    }
                    else
                    {
                        itemCardList[i].transform.SetParent(notFoundParent);
                        itemCardList[i].Init(cardCfgDataList[i], ItemCard.Usage.List);
                    }
                }
                else
                {
                    itemCardList[i].transform.SetParent(foundParent);
                    itemCardList[i].Init(cardCfgDataList[i], ItemCard.Usage.List);
                }
                // Rewritten on every pass; the text left after the last pass gives found cards
                // over all cards.
                foundNumText.text = foundParent.childCount.ToString() + "/" + itemCardList.Count.ToString();
                itemCardList[i].transform.localScale = new Vector3(.7f, .7f, .7f);
                itemCardList[i].SetActive(true);
                // Alpha starts at 0 so InitAnim can fade every card in again on each refresh.
                itemCardList[i].cardCanvasGroup.alpha = 0;
            }

            // Locked configs are ordered by the stage that unlocks them, earliest first.
            unlockCardCfgDatas.Sort((a, b) =>
            {
                return a.stageStartShow.CompareTo(b.stageStartShow);
            });

            // Locked cards are initialised by position with the sorted configs, so the i-th locked
            // slot shows the card that unlocks i-th earliest, whichever instance sits there.
            for (var i = 0; i < lockedParent.childCount; i++)
            {
                lockedParent.GetChild(i).GetComponent<ItemCard>().Init(unlockCardCfgDatas[i], ItemCard.Usage.List);
            }
            InitAnim();
        }

        public void OnCloseBtClick()
        {
            Close();
        }

        /// <summary>
        /// Polls the upgrade buffer each frame and re-sorts the cards at most once per frame when
        /// any upgrade has succeeded; container heights are not recomputed here.
        /// </summary>
        private void LateUpdate()
        {
            var cardUpgradeDatas = TorrevanWorld.entityManager.GetBuffer<CardUpgradeData>(TorrevanWorld.singletonEntity);
            if (cardUpgradeDatas.Length > 0)
            {
                for (var i = 0; i < cardUpgradeDatas.Length; i++)
                {
                    if (cardUpgradeDatas[i].manualUpgradeCardState == CardUpgradeData.ManualUpgradeCardState.Success)
                    {
                        RefreshCards();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Staggered fade: with a wait time of 0.1, three found cards start at 0, 0.1 and 0.2, and
        /// the first not-found card starts at 0.3. Found and not-found cards fade to full alpha,
        /// locked cards only to 0.7.
        /// </summary>
        public void InitAnim()
        {
            var delay = 0f;
            for (var i = 0; i < foundParent.childCount; i++)
            {
                foundParent.GetChild(i).GetComponent<ItemCard>().cardCanvasGroup.DOFade(1, cardFadeAnimTime).SetDelay(delay);
                delay += cardFadeWaitTime;
            }
            for (var i = 0; i < notFoundParent.childCount; i++)
            {
                notFoundParent.GetChild(i).GetComponent<ItemCard>().cardCanvasGroup.DOFade(1, cardFadeAnimTime).SetDelay(delay);
                delay += cardFadeWaitTime;
            }
            for (var i = 0; i < lockedParent.childCount; i++)
            {
                lockedParent.GetChild(i).GetComponent<ItemCard>().cardCanvasGroup.DOFade(0.7f, cardFadeAnimTime).SetDelay(delay);
                delay += cardFadeWaitTime;
            }
        }
    }
}
