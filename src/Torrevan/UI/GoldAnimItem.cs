/*
 * One pooled currency pickup effect. A set of child coin images scatters around the item's
 * position and tweens to a target icon, optionally with a count label and Animator clip, and a
 * sound is chosen by currency. Init must run first to set the target and sprites. PlayAnim then
 * sets a delay and a fixed 1.5 s duration. Update starts the visuals once the delay passes and
 * calls PlayComplete after the duration. PlayComplete hides everything, recenters the coins and
 * returns the state to Idle so GoldAnim can reuse the item.
 */
using DG.Tweening;
using Torrevan.Audio;
using Torrevan.Display;
using Torrevan.ECS;
using Fenleno.Audio;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class GoldAnimItem : DisplayerBase
    {
        public enum State : int
        {
            Idle,
            Playing,
        }
        /// <summary>
        /// GoldAnim reads this to pick idle items and writes it when starting one.
        /// </summary>
        public State state = State.Idle;

        public UnityEngine.Transform imageParent;
        public UnityEngine.Transform animTarget;

        private GoldAnimData goldAnimData;
        /// <summary>
        /// Counts from PlayAnim, and is reset when the delay expires, so duration is measured from
        /// when the visuals start; delay 0.3 means completion about 1.8 s after PlayAnim.
        /// </summary>
        private float elapsed = 0;
        private float delay = 0;
        private float duration = 0;

        public UnityEngine.GameObject goldCountAnimNode;
        public UnityEngine.RectTransform goldNumImage;
        public UnityEngine.UI.Text goldCountText;

        public UnityEngine.Animator animator;

        public void Init(UnityEngine.Transform trans, UnityEngine.Sprite sprite)
        {
            state = State.Idle;
            animTarget = trans;
            transform.localScale = UnityEngine.Vector3.one;
            // Every child coin gets the same sprite and is resized to that sprite's native size.
            for (int i = 0; i < imageParent.childCount; i++)
            {
                UnityEngine.Transform child = imageParent.GetChild(i);
                child.GetComponent<UnityEngine.UI.Image>().sprite = sprite;
                child.GetComponent<UnityEngine.UI.Image>().SetNativeSize();
            }
        }

        private void Update()
        {
            elapsed += UnityEngine.Time.deltaTime;
            // While a delay is pending, only its expiry is checked; the duration check starts
            // after delay is cleared to 0.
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

        public void PlayAnim(GoldAnimData goldAnimData)
        {
            // Half the canvas height gives the top edge; with a sizeDelta.y of 1920 the bottom is
            // -960, and an item placed below that returns here without changing its state or
            // visibility.
            var topPoint = Singleton<UIMgr>.Instance.GetCanvas().GetComponent<UnityEngine.RectTransform>().sizeDelta.y / 2;
            var bottomPoint = -topPoint;
            if (transform.localPosition.y < bottomPoint)
                return;
            
            gameObject.SetActive(true);
            state = State.Playing;
            this.goldAnimData = goldAnimData;
            elapsed = 0;
            delay = this.goldAnimData.delay;
            duration = 1.5f;
            if (delay > 0)
            {
                // Coins stay hidden during the delay; PlayAnimInternal shows them.
                imageParent.gameObject.SetActive(false);
            }
            else
            {
                PlayAnimInternal();
            }
        }

        private void PlayAnimInternal()
        {
            // The layout is rebuilt at once so the count background fits the new text in the same
            // frame.
            if (goldAnimData.isShowNum)
            {
                goldCountAnimNode.SetActive(true);
                goldCountText.text = goldAnimData.count;
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(goldNumImage);
            }

            switch (goldAnimData.itemID)
            {
                case Data.Enum.ItemID.CURRENCY_GOLD:
                    if (goldAnimData.isShowNum)
                    {
                        animator.Play("AM_GetResources_Gold", -1, 0);
                    }
                    // A full share (percentage of 1 or more) plays the normal gold sound; any
                    // smaller share plays the few-gold sound. Diamonds play no Animator clip.
                    Singleton<AudioMgr>.Instance.PlaySound(goldAnimData.goldCountPercentage >= 1 ? AudioID.SOUND_GET_GOLD : AudioID.SOUND_GET_FEW_GOLD);
                    break;
                case Data.Enum.ItemID.CURRENCY_DIAMOND:
                    Singleton<AudioMgr>.Instance.PlaySound(AudioID.SOUND_GET_DIAMOND);
                    break;
                case Data.Enum.ItemID.CURRENCY_TECH:
                    if (goldAnimData.isShowNum)
                    {
                        animator.Play("AM_GetResources_TechPoin", -1, 0);
                    }
                    Singleton<AudioMgr>.Instance.PlaySound(AudioID.SOUND_GET_TECH_POINT);
                    break;
            }

            imageParent.gameObject.SetActive(true);
            // Coin count scales with the share: 10 children at 0.34 gives RoundToInt(3.4) = 3
            // coins, and at 0.25 gives RoundToInt(2.5) = 2, because Unity rounds halves to even.
            int targetCount = UnityEngine.Mathf.RoundToInt(imageParent.childCount * goldAnimData.goldCountPercentage);
            for (int i = 0; i < imageParent.childCount; i++)
            {
                UnityEngine.Transform child = imageParent.GetChild(i);
                child.gameObject.SetActive(i < targetCount);
                if (i < targetCount)
                {
                    // The integer Random.Range excludes its max, so offsets run from -50 to 49 on
                    // x and from 0 to 19 on y.
                    child.localPosition = new UnityEngine.Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(0, 20), 0);
                    // Each coin starts after up to 0.5 s and flies for 0.8 s, so every tween ends
                    // within 1.3 s, inside the 1.5 s duration.
                    child.DOMove(animTarget.position, 0.8f).SetDelay(UnityEngine.Random.Range(0f, 0.5f)).SetEase(Ease.InSine);
                }
            }
        }

        /// <summary>
        /// Recentering the coins here means the next play starts each coin from zero before its
        /// random offset is applied; state is set to Idle last.
        /// </summary>
        private void PlayComplete()
        {
            gameObject.SetActive(false);
            goldCountAnimNode.SetActive(false);
            imageParent.gameObject.SetActive(false);
            for (int i = 0; i < imageParent.childCount; i++)
            {
                imageParent.GetChild(i).localPosition = UnityEngine.Vector3.zero;
            }
            state = State.Idle;
        }
    }
}
