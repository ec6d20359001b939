/*
 * Shows the cards that become available at the current stage. On entry it looks up the cards
 * configured to start showing at the stage's id and turns each into a level-1 bag item with count
 * 0. It hands that list to PanelShowBagItems. If no card matches, the panel closes itself at once
 * without animation. Every close first tells PassStageSystem that the current stage-pass animation
 * has finished.
 */
using System.Collections.Generic;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using UnityEngine;
using UnityEngine.UI;

namespace Torrevan.UI
{
    /// <summary>
    /// 解锁新卡的弹板
    /// Panel-CardUnlock
    /// </summary>
    public class PanelCardUnlock:PanelBase
    {
        public Text titleText;
        public Text continueText;
        public PanelShowBagItems panelShowBagItems;
        
        private List<CardCfgData> unlockedCards;
        private List<BagItemData> bagItemDataList;
        private PassStageSystem passStageSystem;

        protected override bool InitTransform()
        {
            // The system and the list are created once here and reused on each OnEnter.
            passStageSystem=TorrevanWorld.world.GetExistingSystem<PassStageSystem>();
            bagItemDataList = new List<BagItemData>();
            return base.InitTransform();
        }

        public override void OnLanguageChange()
        {
            titleText.text = TorrevanWorld.cfgData.GetTip(TipType.CardsUnlockNewCard);
            continueText.text = TorrevanWorld.cfgData.GetTip(TipType.Continue);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            StageData stageData = TorrevanWorld.GetSingleton<StageData>();
            // unlockedCards is passed by ref, so the config lookup fills it in place.
            TorrevanWorld.cfgData.GetCardCfgDatasByStartShowStage(stageData.id, ref unlockedCards);
            if (unlockedCards.Count>0)
            {
                // Cleared first so cards from an earlier stage do not carry over.
                bagItemDataList.Clear();
                for (int i = 0; i < unlockedCards.Count; i++)
                {
                    CardCfgData cardCfgData = unlockedCards[i];
                    bagItemDataList.Add(new BagItemData()
                    {
                        itemType = cardCfgData.itemType,
                        id = cardCfgData.id,
                        count = 0,
                        rarity = cardCfgData.rarity,
                        level = 1
                    });
                }
                panelShowBagItems.Init(bagItemDataList, ItemCard.Usage.Unlock);
            }
            else
            {
                Close(false);
            }
        }

        public override void Close(bool isAnim)
        {
            passStageSystem.OnCurrentPassStageAnimFinish();
            base.Close(isAnim);
        }

        public void OnContinueBtnClick()
        {
            // Each click advances the item display. The panel closes only when NextStep returns
            // true.
            if (panelShowBagItems.NextStep())
            {
                Close(true);   
            }
        }
        
    }
}
