/*
 * Shows a checkpoint gate that follows CheckPointData.state through an animator, a remaining-time
 * UI and an unlock button. Awake reads the length of the "AM_End" clip, and InitEntity writes it
 * into CheckPointData.openDuration so ECS code can time the opening. LateUpdate maps each state to
 * an Anim value. PlayAnim acts only on a change: it switches the clip and which child UI is
 * visible, and the Opened state hides the whole object. OnClick turns a Ready checkpoint into
 * StartOpen, or shows a tip while PassStageData is still NotReady.
 */
using UnityEngine;
using Unity.Mathematics;
using Torrevan.ECS;
using Torrevan.UI;
using Fenleno.Data;
using Fenleno.Utils;
using Unity.Entities;
using Torrevan.Data.Enum;
using Torrevan.Data.Config;

namespace Torrevan.Display
{
    public class CheckPointDisplayer : DisplayerBase
    {
        public Sticker sticker;
        public Animator animator;
        Anim anim;
        public enum Anim
        {
            Null,
            NotReady,
            Ready,
            Open,
            Opened
        }
        RemainTimeDisplayer remainTimeDisplayer;
        DisplayerBase unlockButton;
        /// <summary>
        /// Local offset of the unlock button from this object, applied when the button is first
        /// parented.
        /// </summary>
        public Vector3 unloadButtonOffset = new Vector3(0, 2.15f, -.8f);
        float openDuration;
        private void Awake()
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>();
            if (animator)
            {
                foreach (var item in animator.runtimeAnimatorController.animationClips)
                {
                    switch (item.name)
                    {
                        case "AM_End":
                            openDuration = item.length;
                            break;
                    }
                }
            }
        }
        public override void InitWorld(TorrevanWorld world)
        {
            base.InitWorld(world);
            InitSticker(ref sticker);
        }
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            // Both child displayers are fetched and parented only once, so a reused displayer
            // keeps them and only rebinds them.
            if (!remainTimeDisplayer)
            {
                remainTimeDisplayer = (RemainTimeDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_REMAIN_TIME);
                remainTimeDisplayer.SetParent(transform);
            }
            remainTimeDisplayer.InitEntity(entity);
            if (!unlockButton)
            {
                unlockButton = torrevanWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_EXIT_BUTTON);
                // Passing false keeps local values, so the offset below is relative to this
                // object.
                unlockButton.CachedTransform.SetParent(CachedTransform, false);
                unlockButton.CachedTransform.localPosition = unloadButtonOffset;
            }
            // The button starts hidden and shows only once the state reaches Ready; the cleared
            // state makes LateUpdate play the entity's state again.
            unlockButton.gameObject.SetActive(false);
            anim = Anim.Null;
            CheckPointData checkPointData = torrevanWorld.entityManager.GetComponentData<CheckPointData>(entity);
            // Hands the clip length to the ECS data so the opening lasts as long as the "AM_End"
            // clip.
            checkPointData.openDuration = openDuration;
            torrevanWorld.entityManager.SetComponentData<CheckPointData>(entity, checkPointData);
        }
        public override void UpdateDisplay()
        {
            CellPosData cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);
            float2 center = cellPosData.Center;
            Vector2 stickPos = torrevanWorld.grid.NormalizedPositionToStickPosition(center);
            sticker.SetPosition(stickPos);
            sticker.SetRotation(Vector2.up);
            remainTimeDisplayer.levelText.text = remainTimeDisplayer.GetLevel().ToString();
            // Checked here as well as in LateUpdate so that an already opened checkpoint hides
            // itself on its first refresh.
            if(torrevanWorld.entityManager.GetComponentData<CheckPointData>(entity).state==CheckPointData.State.Opened)
                PlayAnim(Anim.Opened);
        }


        private void LateUpdate()
        {
            if (!IsWorldPlaying())
                return;
            CheckPointData checkPointData = torrevanWorld.entityManager.GetComponentData<CheckPointData>(entity);

            // Timer visibility is set every frame from the state, apart from the one-time switches
            // inside PlayAnim.
            remainTimeDisplayer.gameObject.SetActive(checkPointData.state == CheckPointData.State.NotReady);

            switch (checkPointData.state)
            {
                // StartOpen has no case, so the current animation stays until the state becomes
                // Opening.
                case CheckPointData.State.NotReady:
                    remainTimeDisplayer.UpdateDisplay();
                    PlayAnim(Anim.NotReady);
                    break;
                case CheckPointData.State.Ready:
                    PlayAnim(Anim.Ready);
                    break;
                case CheckPointData.State.Opening:
                    PlayAnim(Anim.Open);
                    break;
                case CheckPointData.State.Opened:
                    PlayAnim(Anim.Opened);
                    break;
            }
        }
        void PlayAnim(Anim anim)
        {
            if (this.anim == anim)
                return;
            this.anim = anim;
            // The object is reactivated first because Opened deactivates it; the Opened case below
            // hides it again.
            gameObject.SetActive(true);
            string animName = null;
            float normalizedTime=0;
            switch (anim)
            {
                case Anim.NotReady:
                    // NotReady and Ready play the same clip and differ only in which UI element is
                    // shown.
                    animName = "AM_Keep";
                    remainTimeDisplayer.gameObject.SetActive(true);
                    unlockButton.gameObject.SetActive(false);
                    break;
                case Anim.Ready:
                    animName = "AM_Keep";
                    remainTimeDisplayer.gameObject.SetActive(false);
                    unlockButton.gameObject.SetActive(true);
                    break;
                case Anim.Open:
                    animName = "AM_End";
                    remainTimeDisplayer.gameObject.SetActive(false);
                    unlockButton.gameObject.SetActive(false);
                    break;
                case Anim.Opened:
                    gameObject.SetActive(false);
                    break;
            }
           
            if (!string.IsNullOrEmpty(animName))
            {
                animator.Play(animName, -1, normalizedTime);
            }
        }
        //-------------------------------Event--------------------------------
        public void OnClick()
        {
            CheckPointData checkPointData= torrevanWorld.entityManager.GetComponentData<CheckPointData>(entity);
            switch (checkPointData.state)
            {
                case CheckPointData.State.NotReady:
                    break;
                case CheckPointData.State.Ready:
                    PassStageData passStageData = torrevanWorld.entityManager.GetComponentData<PassStageData>(entity);
                    // The click is refused with a tip while PassStageData is NotReady, and the
                    // state stays Ready.
                    if (passStageData.state == PassStageData.State.NotReady)
                    {
                        UIMgr.Instance.ShowTip(TipType.OpenCheckPointWhileNotAllMineWellsUnlocked);
                        return;
                    }
                    checkPointData.state = CheckPointData.State.StartOpen;
                    torrevanWorld.entityManager.SetComponentData<CheckPointData>(entity, checkPointData);
                    
                    break;
                case CheckPointData.State.Opening:
                    break;
                case CheckPointData.State.Opened:
                    break;
            }
        }
    }
}
