/*
 * Shows a text tip animated with DOTween, and each call first kills the sequences left from the
 * previous call. A closeable tip lets input pass through: after an optional delay it fades and
 * scales in, stays for stayDuration, scales out and closes itself. A non-closeable tip blocks
 * input and stays visible until closed elsewhere. It appears either at once or, after the delay,
 * through OnAnimFinish. The optional shutterNode background follows the isShowShutterBg request,
 * shown only after any delay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Torrevan.UI
{
    public class PanelTip : PanelBase
    {
        public Text tipStr;
        /// <summary>
        /// 提示的显示、隐藏动画
        /// </summary>
        public CanvasGroup canvasGroup;

        public GameObject shutterNode;

        /// <summary>
        /// seq drives the scale animation or the plain delay, fadeSeq the alpha, and shutterSeq the
        /// delayed shutter.
        /// </summary>
        private Sequence seq;
        private Sequence fadeSeq;
        private Sequence shutterSeq;
        private bool isShowShutterBg = false;

        public void ShowTip(string str, bool isCloseable = true, bool isShowShutterBg = false, float delay = 0f, float stayDuration = 1)
        {
            tipStr.text = str;
            this.isShowShutterBg = isShowShutterBg;
            // seq is killed only while it is playing.
            if (seq != null && seq.IsPlaying())
            {
                seq.Kill();
            }
            // A tip shown again while it still animates drops its earlier fade and shutter sequences too.
            fadeSeq.Kill();
            shutterSeq.Kill();

            if (shutterNode)
            {
                shutterNode.SetActive(isShowShutterBg);
            }
            // Without an assigned scale node, the panel's own transform is scaled.
            if (scaleAnimNode == null)
            {
                scaleAnimNode = transform;
            }

            if (canvasGroup)
            {
                // Closeable tips do not take input, so clicks reach the UI behind them.
                // Non-closeable tips block them.
                canvasGroup.interactable = !isCloseable;
                canvasGroup.blocksRaycasts = !isCloseable;
            }

            if (isCloseable)
            {
                float fapStayDuration = 0.25f;
                float shutSwitchDuration = 0.03f;

                // activeSelf was just set from isShowShutterBg, so this branch runs only when a
                // shutter was requested together with a delay. The shutter is then hidden until
                // the delay ends.
                if (shutterNode && shutterNode.activeSelf && delay > 0)
                {
                    if (shutterNode)
                    {
                        shutterNode.SetActive(false);
                    }

                    shutterSeq = DG.Tweening.DOTween.Sequence();
                    shutterSeq.AppendInterval(delay);
                    shutterSeq.onComplete = () =>
                    {
                        shutterNode.SetActive(true);
                    };
                    shutterSeq.SetAutoKill(true);
                    shutterSeq.Play();
                }

                canvasGroup.alpha = 0;
                fadeSeq = DG.Tweening.DOTween.Sequence();
                if (delay > 0)
                {
                    fadeSeq.AppendInterval(delay);
                }
                fadeSeq.Append(canvasGroup.DOFade(1, fapStayDuration));
                // Example with delay 0 and stayDuration 1: fade in 0.25 s, wait 1.03 s, fade out
                // 0.22 s, ending at 1.5 s. That is the same moment the scale sequence finishes its
                // 0.25 + 1 + 0.25 s.
                fadeSeq.Append(canvasGroup.DOFade(0, fapStayDuration - shutSwitchDuration).SetDelay(stayDuration + shutSwitchDuration));
                fadeSeq.Play();

                scaleAnimNode.localScale = Vector3.zero;
                seq = DG.Tweening.DOTween.Sequence();
                if (delay > 0)
                {
                    seq.AppendInterval(delay);
                }
                seq.Append(scaleAnimNode.DOScale(new Vector3(1, 1, 1), fapStayDuration).SetEase(DG.Tweening.Ease.InOutBack));
                seq.Append(scaleAnimNode.DOScale(new Vector3(0, 0, 0), fapStayDuration).SetEase(DG.Tweening.Ease.InOutBack).SetDelay(stayDuration));
                // After scaling out, the panel closes without running its own close animation.
                seq.AppendCallback(CloseWithoutAnimation);
                seq.SetAutoKill(true);
                seq.Play();
            }
            else
            {
                if (delay > 0)
                {
                    // The tip is kept invisible during the delay, and OnAnimFinish restores it
                    // when the delay ends.
                    canvasGroup.alpha = 0;
                    scaleAnimNode.localScale = Vector3.zero;

                    if (shutterNode)
                    {
                        shutterNode.SetActive(false);
                    }
                    seq = DG.Tweening.DOTween.Sequence();
                    seq.AppendInterval(delay);
                    seq.onComplete = OnAnimFinish;
                    seq.SetAutoKill(true);
                    seq.Play();
                }
                else
                {
                    OnAnimFinish();
                }
            }
        }

        protected void OnAnimFinish()
        {
            // Restores full alpha and scale and applies the requested shutter state. The tip then
            // stays on screen.
            canvasGroup.alpha = 1;
            scaleAnimNode.localScale = Vector3.one;
            if (shutterNode)
            {
                shutterNode.SetActive(isShowShutterBg);
            }
        }
    }
}
