/*
 * Pooled popup that shows a "×N" gold multiplier at a building's position. PlayAnim fills in the
 * text, resizes the background, and sets a delay and a fixed 5.5 s duration. Update plays the
 * Animator clip once the delay passes. After the duration, PlayComplete restores the background
 * position and full canvas alpha, marks the item Idle and deactivates it for GoldAnim to reuse.
 */
using DG.Tweening;
using Torrevan.Display;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class ItemBuildingAdvanceGoldMultiple : DisplayerBase
    {
        public enum State
        {
            Idle,
            Playing,
        }
        public State state = State.Idle;
        private float elapsed = 0;
        private float delay = 0;
        private float duration = 0;
        
        public UnityEngine.CanvasGroup canvasGroup;
        public UnityEngine.UI.Image bgImage;
        public UnityEngine.UI.Text goldMultipleText;
        public UnityEngine.Animator animator;

        private void Update()
        {
            // Uses the same timing as GoldAnimItem: elapsed is reset when the delay ends, so
            // completion comes about delay + 5.5 s after PlayAnim.
            elapsed += UnityEngine.Time.deltaTime;
            if (delay > 0)
            {
                if (elapsed >= delay)
                {
                    PlayAnimInternal();
                    delay = 0;
                    elapsed = 0;
                }
            }
            else
            {
                if (elapsed >= duration)
                {
                    PlayComplete();
                }
            }
        }

        public void PlayAnim(ECS.BuildingAdvanceGoldMultipleData data)
        {
            gameObject.SetActive(true);
            transform.localScale = UnityEngine.Vector3.one;
            goldMultipleText.text = "×" + data.goldMultiple;
            // Rebuilt immediately so the background is sized to the new multiplier text.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(bgImage.rectTransform);

            state = State.Playing;
            elapsed = 0;
            duration = 5.5f;
            delay = data.delay;
            if (delay > 0)
            {
                // The multiplier text is hidden while the delay is pending.
                goldMultipleText.gameObject.SetActive(false);
            }
            else
            {
                PlayAnimInternal();
            }
        }

        private void PlayAnimInternal()
        {
            animator.Play("AM_ItemBuildingAdvanceGoldMultiple_01");
        }

        private void PlayComplete()
        {
            // Resets these so the next use starts from the same position and opacity; the state is
            // set to Idle before the object is deactivated.
            bgImage.transform.localPosition = UnityEngine.Vector3.zero;
            canvasGroup.alpha = 1;
            state = State.Idle;
            gameObject.SetActive(false);
        }
    }
}
