/*
 * Loading shutter panel that shows a localized "fly to next planet" tip. Awake clears the text and
 * subscribes OnLanguageChange to the config-load-finished event, so the text is filled once the
 * config data is ready. It then forces the panel visible, and OnDestroy removes the subscription
 * again. SetVisible does nothing when the requested state equals the current one.
 */
using Torrevan.Data.Config;
using Torrevan.Display;
using UnityEngine;
using UnityEngine.UI;

namespace Torrevan.UI
{
    public class PanelLoadShutter : PanelBase
    {
        public UnityEngine.CanvasGroup canvasGroup;
        public Text text;

        bool isVisible;

        void Awake()
        {
            text.text = "";
            TorrevanCfgData.eventCenter.AddListener(UIEvent.ConfigLoadFinish, OnLanguageChange);

            // The flag is reset to false first so that the following SetVisible(true) passes the
            // early return and actually applies alpha and activation.
            isVisible = false;
            SetVisible(true);
        }

        void OnDestroy()
        {
            // The null-conditional operator skips the removal entirely when eventCenter is null.
            TorrevanCfgData.eventCenter?.RemoveListener(UIEvent.ConfigLoadFinish, OnLanguageChange);
        }

        public override void OnLanguageChange()
        {
            base.OnLanguageChange();
            text.text = TorrevanWorld.cfgData.GetTip(TipType.FlyToNextPlanet);
        }

        public void SetVisible(bool isVisible)
        {
            if (this.isVisible == isVisible)
            {
                return;
            }
            this.isVisible = isVisible;
            // When hidden, alpha is set to 1/255 rather than 0, and the object is deactivated as
            // well.
            canvasGroup.alpha = isVisible ? 1f : (1f / 255f);
            gameObject.SetActive(isVisible);
        }

    }
}
