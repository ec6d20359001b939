/*
 * Shared panel frame with shutter and close buttons and a title shown either as text or as an
 * image. Other panels route their close action through SetOnCloseBtnClick and set their heading
 * through SetTitle.
 */
using Fenleno;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class PanelBackground : PanelBase
    {
        public UnityEngine.UI.Button shutterBtn;
        public UnityEngine.UI.Button closeBtn;
        
        public UnityEngine.UI.Text titleText;
        public UnityEngine.UI.Image titleImage;

        /// <summary>
        /// This override does not call the base; it only clears the two flags.
        /// </summary>
        public override void OnCloseFinish()
        {
            isOpened = false;
            isClosing = false;
        }

        /// <summary>
        /// Both buttons are cleared before the handler is added, so repeated calls never stack
        /// handlers; null leaves both with no listener, and a missing button is skipped.
        /// </summary>
        public void SetOnCloseBtnClick(UnityEngine.Events.UnityAction onClick)
        {
            if (shutterBtn)
            {
                shutterBtn.onClick.RemoveAllListeners();
                if (onClick != null)
                {
                    shutterBtn.onClick.AddListener(onClick);
                }
            }
            if (closeBtn)
            {
                closeBtn.onClick.RemoveAllListeners();
                if (onClick != null)
                {
                    closeBtn.onClick.AddListener(onClick);
                }
            }
        }

        /// <summary>
        /// Showing the text title hides the image title; the sprite overload below does the
        /// reverse, so only one title is visible at a time.
        /// </summary>
        public void SetTitle(string title)
        {
            if (titleText)
            {
                titleText.gameObject.SetActive(true);
                titleText.text = title;
            }
            if (titleImage)
            {
                titleImage.gameObject.SetActive(false);
            }
        }
        public void SetTitle(UnityEngine.Sprite title)
        {
            if (titleText)
            {
                titleText.gameObject.SetActive(false);
            }
            if (titleImage)
            {
                titleImage.gameObject.SetActive(true);
                titleImage.sprite = title;
            }
        }
    }
}
