/*
 * Effect shown on a cell that can merge, with a level number that pops out when a merge succeeds.
 * PlayAnim switches between a looping mergeable clip and an end clip, and the end clip also moves
 * and fades the level display with DOTween. While the end clip runs, SetVisible only records the
 * wanted visibility. Update applies it once endDuration has passed, then resets anim to Null.
 */
using Torrevan.ECS;
using Fenleno.Utils;
using UnityEngine;
using Random = Unity.Mathematics.Random;
using Unity.Mathematics;
using DG.Tweening;

namespace Torrevan.Display
{
    /// <summary>
    /// 显示能合体的格子的特效.
    /// </summary>
    public class MergeEffectDisplayer : CellDisplayer
    {
        public Animator animator;

        public LevelDisplayer levelDisplayer;
        /// <summary>
        /// Captured in Awake so that every merge success restarts the level move from the same
        /// spot.
        /// </summary>
        private Vector3 levelDisplayerOriginPos;
        public Vector3 levelAnimMovement;
        public Vector3[] levelUpSpritePositions;
        public float levelMoveDuration;
        public float levelFadeDuration;
        public float levelFadeDelay;

        public float endDuration;

        public Anim anim;
        
        private bool isVisible;
        private float elapsed;
        
        public enum Anim
        {
            Null,
            Mergeable,
            MergeSuccess,
        }

        private void Awake()
        {
            levelDisplayerOriginPos = levelDisplayer.CachedTransform.localPosition;
        }

        public void PlayAnim(Anim anim)
        {
            if (this.anim == anim)
            {
                return;
            }

            this.anim = anim;
            string name = null;
            switch (anim)
            {
                case Anim.Mergeable:
                    name = "AM_Keep";
                    levelDisplayer.gameObject.SetActive(false);
                    break;
                case Anim.MergeSuccess:
                    name = "AM_End";
                    elapsed = 0;
                    levelDisplayer.gameObject.SetActive(true);
                    levelDisplayer.CachedTransform.localPosition = levelDisplayerOriginPos;
                    // Snapped back to the origin first, then eased out by levelAnimMovement over
                    // levelMoveDuration.
                    levelDisplayer.CachedTransform.DOLocalMove(levelDisplayerOriginPos + levelAnimMovement, levelMoveDuration).SetEase(Ease.OutQuart);
                    LevelAlpha = Color.white;
                    // Fades alpha from 1 to 0 after levelFadeDelay. Both the text and the sprite
                    // follow through LevelAlpha.
                    DOTween.ToAlpha(() => LevelAlpha, x => LevelAlpha = x, 0, levelFadeDuration).SetDelay(levelFadeDelay);
                    break;
            }

            if (!string.IsNullOrEmpty(name))
            {
                animator.Play(name);
            }
        }

        /// <summary>
        /// Reads the text color but writes both the text and the sprite, so their colors stay
        /// equal.
        /// </summary>
        private Color LevelAlpha
        {
            get => levelDisplayer.text.color;
            set
            {
                levelDisplayer.text.color = value;
                levelDisplayer.spriteRenderer.color = value;
            }
        }

        public void SetLevel(int level)
        {
            Transform trans = levelDisplayer.spriteRenderer.transform;
            // Levels below 10 use the first sprite position and levels of 10 or more use the
            // second: 9 gives index 0 and 12 gives index 1. The array needs at least two entries.
            trans.localPosition = levelUpSpritePositions[level < 10? 0: 1];
            
            levelDisplayer.SetLevelText(level);
        }

        public void SetVisible(bool isVisible)
        {
            this.isVisible = isVisible;
            
            // During MergeSuccess the change waits for Update to apply it.
            if (anim != Anim.MergeSuccess)
            {
                gameObject.SetActive(isVisible);
            }
        }

        private void Update()
        {
            if (anim == Anim.MergeSuccess)
            {
                elapsed += Time.deltaTime;
                if (elapsed >= endDuration)
                {
                    // Resetting to Null lets the next PlayAnim with either state pass the repeat
                    // check.
                    anim = Anim.Null;

                    gameObject.SetActive(isVisible);
                    levelDisplayer.gameObject.SetActive(false);
                }
            }
        }
    }
}
