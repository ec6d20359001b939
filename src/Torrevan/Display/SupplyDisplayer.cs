/*
 * Drives the look of a supply entity on the planet grid from its SupplyData state. A Born supply
 * plays a birth clip that can ease it from the base field's spawn anchor to its cell, an Idle one
 * loops the idle clip and now and then swaps in a numbered random idle clip, and an Opening one
 * plays the open clip with an optional sound. InitEntity reads clip lengths from the animator into
 * SupplyData and local timers. UpdateDisplay starts Born or Idle, and LateUpdate advances the
 * timers. A click on an idle supply sets TryOpen.
 */
using DG.Tweening;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using UnityEngine;
using Fenleno.Audio;
using Fenleno.Utils;

namespace Torrevan.Display
{
    [RequireComponent(typeof(PlanetGridElement))]
    public class SupplyDisplayer : DisplayerBase
    {
        /// <summary>
        /// Random idle clips are named with this prefix and a 1-based number; for example,
        /// AM_Idle_02 fills slot 1 of randomIdleDurations.
        /// </summary>
        private const string RANDOM_IDLE_ANIM_NAME_PREFIX = "AM_Idle_";
        public enum Anim
        {
            Null,
            Born,
            Idle,
            Open,
            RandomIdle,
        }
        public PlanetGridElement gridElement;
        public Animator animator;
        public Vector2 playIdleAnimRandomCountRange;  // x: min, y: max
        /// <summary>
        /// Number of numbered random idle clips; zero or less turns random idles off and leaves
        /// randomIdleDurations null.
        /// </summary>
        public int randomIdleAnimCount;
        public Ease ease = Ease.InOutSine;
        /// <summary>
        /// When false, a born supply stays at its cell and only the clip's length times the switch
        /// to Idle.
        /// </summary>
        public bool moveWhenBorn = true;
        public int openAudioId = -1;

        /// <summary>
        /// The animation last started; PlayAnim compares against it, so a repeated request for the
        /// same animation does nothing.
        /// </summary>
        private Anim anim = Anim.Null;
        private float bornElapsed;
        private float bornDuration;
        private float idleElapsed;
        private float idleDuration;
        private int targetIdleAnimPlayCount;
        private int curIdleAnimPlayCount;
        private int randomIdleAnimIndex;
        private float[] randomIdleDurations;

        private Vector3 bornStartPos;
        private Vector3 bornEndPos;

        private void Awake()
        {
            if (gridElement == null)
            {
                gridElement = GetComponent<PlanetGridElement>();
            }
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
            if (randomIdleAnimCount > 0)
            {
                randomIdleDurations = new float[randomIdleAnimCount];
            }
        }

        private void LateUpdate()
        {
            if (!IsWorldPlaying())
            {
                return;
            }
            SupplyData sData = torrevanWorld.entityManager.GetComponentData<SupplyData>(entity);
            // Born and Idle share a branch because the displayer's own anim, not the ECS state,
            // decides which timer runs; any other state besides Opening is ignored here.
            switch (sData.state)
            {
                case SupplyData.State.Born:
                case SupplyData.State.Idle:
                    if (anim == Anim.Born)
                    {
                        bornElapsed += Time.deltaTime;
                        float t = Mathf.Clamp01(bornElapsed / bornDuration);
                        if (moveWhenBorn)
                        {
                            // Easing is applied only when moving; either way Idle starts once t
                            // reaches 1.
                            t = DOVirtual.EasedValue(0f, 1f, t, ease);
                            CachedTransform.position = Vector3.Lerp(bornStartPos, bornEndPos, t);
                        }
                        if (t >= 1f)
                        {
                            PlayAnim(Anim.Idle);
                        }
                    }
                    else if (anim == Anim.Idle)
                    {
                        if (randomIdleAnimCount > 0)
                        {
                            idleElapsed += Time.deltaTime;
                            if (idleElapsed >= idleDuration)
                            {
                                // Subtracting the loop length instead of resetting to zero keeps
                                // the leftover time, so each pass counts one full idle loop in
                                // step with the looping clip.
                                idleElapsed -= idleDuration;
                                curIdleAnimPlayCount++;
                                if (curIdleAnimPlayCount >= targetIdleAnimPlayCount)
                                {
                                    PlayAnim(Anim.RandomIdle);
                                }
                            }
                        }

                        // supply的类型为worker时，检查是否需要插入新手引导
                        if (sData.contentEntityType == EntityType.Worker)
                        {
                            torrevanWorld.world.GetExistingSystem<SpawnGuideSystem>().CreateGuide(GuideType.OpenSupplyGuide, false, entity, default);
                        }
                    }
                    else if (anim == Anim.RandomIdle)
                    {
                        idleElapsed += Time.deltaTime;
                        // Returns to Idle after the chosen clip's length; PlayAnim(Idle) then
                        // picks a new loop target.
                        if (idleElapsed >= randomIdleDurations[randomIdleAnimIndex])
                        {
                            PlayAnim(Anim.Idle);
                        }
                    }
                    break;
                case SupplyData.State.Opening:
                    // This is requested every frame while Opening, but PlayAnim ignores the
                    // repeats, so the clip and its sound start once.
                    PlayAnim(Anim.Open);
                    break;
            }
        }

        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            gridElement.Init(this);
            if (animator)
            {
                // The born and open lengths are written into the entity's SupplyData, while the
                // idle lengths stay on this displayer.
                SupplyData supplyData = torrevanWorld.entityManager.GetComponentData<SupplyData>(entity);
                AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
                foreach (AnimationClip clip in clips)
                {
                    switch (clip.name)
                    {
                        case "AM_Born":
                            supplyData.bornDuration = clip.length;
                            break;
                        case "AM_Open":
                            supplyData.openDuration = clip.length;
                            break;
                        case "AM_Idle":
                            idleDuration = clip.length;
                            break;
                        default:
                            // Any other clip name is read as the prefix plus a number; names that
                            // fail to parse, or numbers outside 1 to randomIdleAnimCount, are
                            // skipped.
                            if (randomIdleDurations != null && clip.name.StartsWith(RANDOM_IDLE_ANIM_NAME_PREFIX) && int.TryParse(clip.name.Substring(RANDOM_IDLE_ANIM_NAME_PREFIX.Length), out int index))
                            {
                                index--;
                                if (index >= 0 && index < randomIdleDurations.Length)
                                {
                                    randomIdleDurations[index] = clip.length;
                                }
                            }
                            break;
                    }
                }
                // Written back only when an animator exists; without one, SupplyData keeps its
                // durations.
                torrevanWorld.entityManager.SetComponentData(entity, supplyData);
            }
        }

        public override void UpdateDisplay()
        {
            gridElement.UpdateCell(true);
            gridElement.sticker.SetRotation(Vector2.up);
            SupplyData supplyData = torrevanWorld.entityManager.GetComponentData<SupplyData>(entity);
            switch (supplyData.state)
            {
                case SupplyData.State.Born:
                    // PlayAnim returns true only when Born is newly started, so the move is set up
                    // once and not on every refresh.
                    if (PlayAnim(Anim.Born))
                    {
                        // The cell position set by UpdateCell above becomes the end point; the
                        // start is the supply anchor of the displayer for the singleton
                        // BaseFieldData entity.
                        bornEndPos = CachedTransform.position;
                        Entity bfEntity = torrevanWorld.entityManager.CreateEntityQuery(ComponentType.ReadOnly<BaseFieldData>()).GetSingletonEntity();
                        BaseFieldDisplayer baseFieldDisplayer = (BaseFieldDisplayer)torrevanWorld.entityController.GetDisplayer(bfEntity);
                        bornStartPos = baseFieldDisplayer.supplyBornAnchorTrans.position;
                        bornDuration = supplyData.bornDuration;
                        bornElapsed = 0f;
                        // Placed at the start point at once, so the move begins from the anchor on
                        // the next LateUpdate.
                        CachedTransform.position = moveWhenBorn ? bornStartPos : bornEndPos;
                    }
                    break;
                case SupplyData.State.Idle:
                    PlayAnim(Anim.Idle);
                    break;
            }
        }
        void OnClick()
        {
            SupplyData supplyData = torrevanWorld.entityManager.GetComponentData<SupplyData>(entity);
            // Only idle supplies react; the state is written back because GetComponentData returns
            // a copy.
            if (supplyData.state == SupplyData.State.Idle)
            {
                supplyData.state = SupplyData.State.TryOpen;
                torrevanWorld.entityManager.SetComponentData(entity, supplyData);
            }
        }

        /// <summary>
        /// Returns false when there is no animator or the animation is already current; otherwise
        /// it records the animation, resets that animation's timers, starts the clip and returns
        /// true.
        /// </summary>
        private bool PlayAnim(Anim anim)
        {
            if (!animator)
            {
                return false;
            }
            if (this.anim == anim)
            {
                return false;
            }
            this.anim = anim;
            string playAnimName = null;
            float normalizedTimeOffset = 0f;
            switch (this.anim)
            {
                case Anim.Idle:
                    playAnimName = "AM_Idle";
                    if (randomIdleAnimCount > 0)
                    {
                        idleElapsed = 0f;
                        curIdleAnimPlayCount = 0;
                        // A float is drawn in the range and then rounded; a range of (2, 4) gives
                        // 2, 3 or 4 idle loops before a random idle.
                        targetIdleAnimPlayCount = Mathf.RoundToInt(Random.Range(playIdleAnimRandomCountRange[0], playIdleAnimRandomCountRange[1]));
                    }
                    break;
                case Anim.Born:
                    playAnimName = "AM_Born";
                    bornElapsed = 0f;
                    break;
                case Anim.Open:
                    playAnimName = "AM_Open";
                    if (openAudioId >= 0)
                    {
                        Singleton<AudioMgr>.Instance.PlaySound(openAudioId);
                    }
                    break;
                case Anim.RandomIdle:
                    idleElapsed = 0f;
                    randomIdleAnimIndex = Random.Range(0, randomIdleAnimCount);
                    // The clip name is built from the index, so index 0 becomes AM_Idle_01 and
                    // index 2 becomes AM_Idle_03.
                    playAnimName = $"AM_Idle_0{randomIdleAnimIndex + 1}";
                    break;
            }
            if (playAnimName != null)
            {
                // Layer -1 plays the first state with this name, starting at normalized time 0.
                animator.Play(playAnimName, -1, normalizedTimeOffset);
            }
            return true;
        }
    }
}
