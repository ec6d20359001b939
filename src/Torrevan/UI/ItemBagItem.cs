/*
 * Base view for a reward entry in the bag. Init stores the data, writes "+count" and then calls
 * the overridable UpdateLanguageText for subclass text. Each time the object is enabled, it plays
 * the entry effect chosen by the anim field; Null plays nothing.
 */
using DG.Tweening;
using Torrevan.Data.Enum;

namespace Torrevan.UI
{
    public class ItemBagItem : UiItemBase
    {
        public enum Anim
        {
            Null,
            ShowSingle,
            ShowAll,
            Unlock
        }
        public Anim anim;
        public UnityEngine.GameObject card;
        public UnityEngine.GameObject cardFx;
        public UnityEngine.UI.Text numText;
        public UnityEngine.Animator animator;

        public BagItemData bagItemData;

        private void OnEnable()
        {
            // ShowSingle shows the effect first and reveals the card 0.55 s later through Invoke,
            // which finds ShowCard by its name.
            if (anim == Anim.ShowSingle)
            {
                cardFx.SetActive(true);
                card.SetActive(false);
                Invoke("ShowCard", 0.55f);
            }
            else if (anim == Anim.ShowAll)
            {
                cardFx.SetActive(false);
                card.SetActive(true);
                // ShowAll pops the card in by scaling it from 0 to 1 over 0.2 s.
                card.transform.localScale = UnityEngine.Vector3.zero;
                card.transform.DOScale(1, 0.2f);
            }
            else if (anim == Anim.Unlock)
            {
                cardFx.SetActive(false);
                card.SetActive(true);
                // Unlock moves only the x position: the card starts at x = 900 and slides to 0
                // over 0.35 s.
                var p = card.transform.localPosition;
                p.x = 900;
                card.transform.localPosition = p;
                card.transform.DOLocalMoveX(0, 0.35f).SetEase(Ease.OutQuad);
            }
        }

        private void ShowCard()
        {
            card.SetActive(true);
        }

        /// <summary>
        /// The base ignores param; ItemCard reads it as a Usage.
        /// </summary>
        public virtual void Init(BagItemData bagItemData, object param)
        {
            this.bagItemData = bagItemData;
            numText.text = "+" + bagItemData.count;
            UpdateLanguageText();
        }

        protected virtual void UpdateLanguageText()
        {

        }
    }
}
