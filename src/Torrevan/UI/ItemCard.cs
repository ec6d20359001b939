/*
 * A card view that extends the bag item with a config-driven name, icon and background, plus level
 * and upgrade progress for cards whose stage is unlocked. Both Init overloads store the usage and
 * CardCfgData, then run SetupNodeVisibleByUsage, RefreshCardInfo and UpdateLanguageText in that
 * order. The order matters because the later two check activeInHierarchy on nodes the setup
 * toggles. A language change reruns the refresh. In List usage, the card button opens the upgrade
 * panel for this card.
 */
using Fenleno;
using Fenleno.Utils;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Data;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;

namespace Torrevan.UI
{
    public class ItemCard : ItemBagItem
    {
        public enum Usage
        {
            List,
            Upgrade,
            Unlock,
            Reward
        }
        /// <summary>
        /// Chooses which nodes are shown; Unlock also stops RefreshCardInfo before the lock and
        /// progress section.
        /// </summary>
        public Usage usage;
        public Sprite progress;
        public Sprite progressComplete;
        public Sprite progressIcon;
        public Sprite progressIconComplete;
        public Image bgImage;
        public Image icon;
        public Text nameText;
        public Text levelText;
        public Text progressNumText;
        public Image progressImage;
        public GameObject progressIconImage;
        public GameObject progressIconImage2;
        public GameObject levelProgress;

        private CardCfgData cardCfgData;
        public CanvasGroup cardCanvasGroup;
        public GameObject notFound;
        public Text notFoundText;
        public GameObject locked;
        public Text lockedText;
        public GameObject cardBtClick;
        public GameObject progressImageAnim;

        public GameObject unlockNode;
        public Text unlockNameText;
        
        public override void Init(BagItemData bagItemData, object param)
        {
            // The base call already runs UpdateLanguageText once, before the config and node
            // visibility are set; the call at the end repeats it with the final state.
            base.Init(bagItemData, param);
            
            // A null param keeps whatever usage the field already holds.
            if (param != null)
                usage = (Usage)param;
            cardCfgData = TorrevanWorld.cfgData.GetCardCfgData(bagItemData.id, bagItemData.rarity);

            SetupNodeVisibleByUsage();

            RefreshCardInfo();

            UpdateLanguageText();
        }

        public void Init(CardCfgData data, Usage usage)
        {
            this.usage = usage;
            cardCfgData = data;
            // Builds a bag key from the config so RefreshCardInfo can look up the owned entry;
            // count is left at its default and numText is not written by this overload.
            bagItemData = new BagItemData() { itemType = cardCfgData.itemType, id = cardCfgData.id, rarity = cardCfgData.rarity};

            SetupNodeVisibleByUsage();

            RefreshCardInfo();

            UpdateLanguageText();
        }

        void SetupNodeVisibleByUsage()
        {
            nameText.gameObject.SetActive(usage != Usage.Unlock);
            numText.gameObject.SetActive(usage == Usage.Reward);
            cardFx.SetActive(usage == Usage.Reward);
            cardBtClick.SetActive(usage == Usage.List);
            unlockNode.SetActive(usage == Usage.Unlock);

            //部分区域始终隐藏，通过一些条件确定是否显示且都需要刷新
            levelProgress.SetActive(false);
            notFound.SetActive(false);
            locked.SetActive(false);

            card.SetActive(true);
        }

        public override void OnLanguageChange()
        {
            base.OnLanguageChange();

            // cardCfgData is null until an Init has run, so an earlier language change only
            // updates the text.
            if (cardCfgData != null)
            {
                RefreshCardInfo();
            }

            UpdateLanguageText();
        }

        protected override void UpdateLanguageText()
        {
            // The not-found text is only written while RefreshCardInfo has that node shown,
            // meaning the card has no count and no level.
            if (notFoundText.gameObject.activeInHierarchy)
            {
                notFoundText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsNotFound);
            }
        }

        private void RefreshCardInfo()
        {
            // The name is looked up once and written only to the labels that the current usage
            // leaves active.
            string name = TorrevanWorld.cfgData.GetItemString(cardCfgData.NameKey);

            if (nameText.gameObject.activeInHierarchy)
            {
                nameText.text = name;
            }

            if (unlockNameText.gameObject.activeInHierarchy)
            {
                unlockNameText.text = name;
            }


            Singleton<ResMgr>.Instance.LoadSpriteAsync(cardCfgData.icon, icon, true);
            Singleton<ResMgr>.Instance.LoadSpriteAsync(cardCfgData.BgIcon, bgImage, true);

            // Unlock cards show only name and art; lock state and progress are skipped.
            if (usage == Usage.Unlock)
            {
                return;
            }

            var stageData = TorrevanWorld.GetSingleton<StageData>();
            // A card whose start stage is still locked is dimmed to 0.7 alpha and labelled with
            // that stage's name.
            if (!stageData.IsCardUnlocked(cardCfgData.stageStartShow))
            {
                locked.SetActive(true);

                cardCanvasGroup.alpha = 0.7f;
                lockedText.text = TorrevanWorld.cfgData.GetItemString(TorrevanWorld.cfgData.GetStageInfoCfgData(TorrevanWorld.themeType, cardCfgData.stageStartShow).NameKey);

            }
            else
            {
                cardCanvasGroup.alpha = 1f;
                
                var bagData = TorrevanWorld.GetSingleton<BagData>();
                var data = bagData.GetBagItemData(TorrevanWorld.entityManager, bagItemData);
                
                // A card counts as owned when it has any count or a level above 0; otherwise the
                // not-found node is shown.
                if (data.count != 0 || data.level > 0)
                {
                    // The count is rounded up for display: 2.3 shows as 3. With 3 of 5 the label
                    // reads "3/5" and the bar fills 0.6; at 5 or more the fill is clamped to 1 by
                    // the Image, which switches to the complete sprite and effect.
                    float count = Mathf.CeilToInt((float)data.count.ToDouble());
                    TorrevanWorld.cfgData.GetCardUpgradeCount(cardCfgData.rarity, data.level, out int needNum, out Fenleno.Data.BigNumber speedUpTech);
                    levelProgress.SetActive(true);
                    levelText.text = string.Format(TorrevanWorld.cfgData.GetTip(TipType.LevelText), data.level);
                    progressNumText.text = count.ToString() + "/" + needNum;
                    progressImage.fillAmount = count / (float)needNum;
                    if (progressImage.fillAmount >= 1)
                    {
                        progressImageAnim.SetActive(true);
                        progressImage.sprite = progressComplete;
                    }
                    else
                    {
                        progressImageAnim.SetActive(false);
                        progressImage.sprite = progress;
                    }

                    // Both icons are cleared, then chosen from the raw count: below the upgrade
                    // need shows the first icon, and at or above the need shows the second,
                    // animated only when techPoint covers speedUpTech.
                    progressIconImage.SetActive(false);
                    progressIconImage2.SetActive(false);
                    if (data.count < needNum)
                    {
                        progressIconImage.SetActive(true);
                    }
                    if (data.count >= needNum && bagData.techPoint < speedUpTech)
                    {
                        progressIconImage2.SetActive(true);
                        progressIconImage2.GetComponent<Animator>().enabled = false;
                    }
                    if (data.count >= needNum && bagData.techPoint >= speedUpTech)
                    {
                        progressIconImage2.SetActive(true);
                        progressIconImage2.GetComponent<Animator>().enabled = true;
                    }
                }
                else
                {
                    notFound.SetActive(true);
                }
            }
        }

        public void CardBtClick()
        {
            // The panel is opened and then initialized with this card's config and no entity.
            Singleton<UIMgr>.Instance.AddPanelAsync<PanelCardUpgrade>(null, (panel, errorMsg) =>
            {
                panel.Open();
                panel.Init(cardCfgData, Entity.Null);
            }, false);
        }
    }
}
