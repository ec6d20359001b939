/*
 * Shows a mine field building and plays its animations from BuildingData and MineFieldData.
 * InitEntity binds a pooled building UI element and stores the length of the AM_Born clip in
 * MineFieldData.bornDuration. UpdateDisplay places the sticker, mirrors fields right of the middle
 * column and keeps the Producing clip running. LateUpdate starts Born when it is flagged and no
 * chest is being opened, and turns getRewardAnimFlag into Ready or GetReward depending on the
 * produce state. It returns timed clips to Producing once their length has elapsed, using the
 * elapsed and duration fields that PlayAnim resets.
 */
using UnityEngine;
using Torrevan.ECS;
using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.Display
{
    /// <summary>
    /// 矿场
    /// </summary>
    public class MineFieldDisplayer : DisplayerBase
    {
        public Sticker sticker;
        public Animator animator;
        public BuildingUiDisplayer buildingUiDisplayer;
        public Transform uiAnchor;

        private Anim anim;
        
        /// <summary>
        /// Time since the current clip started, and that clip's length as set by PlayAnim. Used to
        /// end Ready in Auto mode and to end Born and GetReward.
        /// </summary>
        private float elapsed;
        private float duration;
        
        public Transform buildingUiDisplayerNode;
        
        /// <summary>
        /// True from the start of Born until its clip ends. It blocks the reward handling in
        /// LateUpdate.
        /// </summary>
        public bool isPlayingBorn;
        
        private enum Anim
        {
            Null,
            Born,
            Producing,
            Ready,
            GetReward,
        }
        
        public override void InitWorld(TorrevanWorld world)
        {
            base.InitWorld(world);

            InitSticker(ref sticker);
        }
        
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            
            if (!buildingUiDisplayer)
            {
                buildingUiDisplayer =
                    (BuildingUiDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.UIElement,
                        EntityID.UI_ELEMENT_BUILDING);
            }

            buildingUiDisplayer.InitEntity(entity);
            // Reparented on every init, unlike the one-time lookup above.
            buildingUiDisplayer.SetParent(buildingUiDisplayerNode);
            
            // Hidden until UpdateDisplay sees a produce state other than Born.
            buildingUiDisplayer.gameObject.SetActive(false);

            var mineFieldData = torrevanWorld.entityManager.GetComponentData<MineFieldData>(entity);
            if (!animator)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (animator)
            {
                var animationClips = animator.runtimeAnimatorController.animationClips;
                foreach (var animationClip in animationClips)
                {
                    if (animationClip.name == "AM_Born")
                    {
                        // Stores the Born clip length in seconds. If no clip has that name, the
                        // field keeps its previous value.
                        mineFieldData.bornDuration = animationClip.length;
                    }
                }
            }

            // Written back because the component was read by value.
            torrevanWorld.entityManager.SetComponentData(entity, mineFieldData);
        }
        
        public override void UpdateDisplay()
        {
            var buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            
            var gridData = torrevanWorld.entityManager.GetComponentData<GridData>(torrevanWorld.singletonEntity);

            var cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);

            var pos = cellPosData.Center;
            var p = torrevanWorld.grid.NormalizedPositionToStickPosition(pos);
            sticker.SetPosition(p);
            
            if (buildingData.produceState != BuildingData.ProduceState.Born)
            {
                buildingUiDisplayer.gameObject.SetActive(true);
            }

            // Fields right of the middle column are mirrored. With 7 columns, that means col 4 and
            // above. Others get scale 1 back, so a pooled instance that was flipped is not.
            if (cellPosData.col > gridData.columnCount / 2)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
            
            buildingUiDisplayer.UpdateDisplay();

            // A running Born or Get clip is left to fall back to Idle in LateUpdate.
            if (anim != Anim.Born && anim != Anim.GetReward)
                PlayAnim(Anim.Producing);
        }

        private void LateUpdate()
        {
            if (!IsWorldPlaying())
            {
                return;
            }
            
            var mineFieldData = torrevanWorld.entityManager.GetComponentData<MineFieldData>(entity);
            var singletonEntity = torrevanWorld.singletonEntity;
            var openChestDataBuffer = torrevanWorld.entityManager.GetBuffer<OpenChestData>(singletonEntity);
            // Born waits while the singleton's OpenChestData buffer has entries. The flag stays
            // set, so the start is retried each frame.
            if (mineFieldData.playBornAnimFlag && openChestDataBuffer.Length == 0)
            {
                mineFieldData.playBornAnimFlag = false;
                isPlayingBorn = true;
                
                torrevanWorld.entityManager.SetComponentData(entity, mineFieldData);
                
                // Reset to Null so PlayAnim restarts the clip even if anim already holds that
                // value. The reward branches below do the same.
                anim = Anim.Null;
                PlayAnim(Anim.Born);
            }
            
            var buildingData = torrevanWorld.entityManager.GetComponentData<BuildingData>(entity);
            // Auto mode: the flag opens the field with Ready, and Ready hands over to GetReward
            // after its own clip length. For example, an Open clip of 0.8 s switches on the first
            // frame where elapsed reaches 0.8.
            if (buildingData.produceState == BuildingData.ProduceState.Auto && !isPlayingBorn)
            {
                if (buildingData.getRewardAnimFlag)
                {
                    buildingData.getRewardAnimFlag = false;
                    torrevanWorld.entityManager.SetComponentData(entity, buildingData);
                    
                    anim = Anim.Null;
                    PlayAnim(Anim.Ready);
                }
                else if (anim == Anim.Ready)
                {
                    elapsed += Time.deltaTime;
                    if (elapsed >= duration)
                    {
                        PlayAnim(Anim.GetReward);
                    }
                }
            }
            else if (buildingData.produceState == BuildingData.ProduceState.Manual && !isPlayingBorn)
            {
                // Manual mode: the flag goes straight to GetReward, and a pending reward holds
                // Ready with no timer.
                if (buildingData.getRewardAnimFlag)
                {
                    buildingData.getRewardAnimFlag = false;
                    torrevanWorld.entityManager.SetComponentData(entity, buildingData);
                    
                    anim = Anim.Null;
                    PlayAnim(Anim.GetReward);
                }
                else if (buildingData.rewardState == BuildingData.RewardState.WaitForGet)
                {
                    PlayAnim(Anim.Ready);
                }
            }

            // Born and GetReward end after their clip length and fall back to Producing. Ending
            // Born also releases the reward handling above.
            if (anim == Anim.Born || anim == Anim.GetReward)
            {
                elapsed += Time.deltaTime;
                if (elapsed >= duration)
                {
                    if (anim == Anim.Born)
                    {
                        isPlayingBorn = false;
                    }

                    PlayAnim(Anim.Producing);
                }
            }
        }

        /// <summary>
        /// Plays the clip mapped to anim from its start and records its length. A repeat of the
        /// current anim does nothing.
        /// </summary>
        private void PlayAnim(Anim anim)
        {
            if (this.anim == anim)
            {
                return;
            }

            this.anim = anim;
            string name = null;
            switch (anim)
            {
                case Anim.Born:
                    name = "AM_Born";
                    break;
                case Anim.Producing:
                    name = "AM_Idle";
                    break;
                case Anim.Ready:
                    name = "AM_Open";
                    break;
                case Anim.GetReward:
                    name = "AM_Get";
                    break;
            }

            elapsed = 0;
            // Duration is found by clip name. With no match, it keeps the previous length.
            var clips = animator.runtimeAnimatorController.animationClips;
            foreach (var clip in clips)
            {
                if (name == clip.name)
                {
                    duration = clip.length;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(name))
            {
                // Layer -1 and normalized time 0 restart the clip from its beginning, even when it
                // is already playing.
                animator.Play(name, -1, 0);
            }
        }
    }
}
