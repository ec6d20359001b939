// Stand-in for Jagapippi.AutoScreen (AutoScreen): SafeArea fits its RectTransform to the screen's safe area.
using UnityEngine;

namespace Jagapippi.AutoScreen
{
    public class SafeArea : MonoBehaviour
    {
        /// <summary>
        /// Stretches the rect over the safe area. The stand-in device has no notch or rounded corners, so the
        /// safe area is the whole screen.
        /// </summary>
        public void UpdateRect()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        }
    }
}
