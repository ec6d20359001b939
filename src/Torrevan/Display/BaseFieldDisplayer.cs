/*
 * Shows a base-field entity on the grid and drives its animator through a born clip, an idle clip
 * and an open clip. InitWorld and InitEntity wire up a sticker, a worker-spawn displayer and a
 * building UI displayer taken from the entity controller. UpdateDisplay places the sticker at the
 * cell center and forwards the refresh to both children. LateUpdate reads one-shot flags from
 * BaseFieldData, clears them in the ECS data and restarts the matching clip, then falls back to
 * idle once a born or open clip has run its length. PlayAnim ignores a request for the state it
 * already holds, so callers reset anim to Null to force a restart.
 */
using UnityEngine;
using Torrevan.ECS;
using Torrevan.Data.Enum;
using Torrevan.Data.Config;
using Unity.Entities;
namespace Torrevan.Display
{
    public class BaseFieldDisplayer : DisplayerBase
    {
        public Sticker sticker;
        public Transform supplyBornAnchorTrans;
        public Animator animator;
        public SpawnWorkerDisplayer spawnWorkerDisplayer;
        public BuildingUiDisplayer buildingUiDisplayer;
        /// <summary>
        /// Current animation state, shared by UpdateDisplay, LateUpdate and PlayAnim; PlayAnim
        /// compares against it to skip repeat requests.
        /// </summary>
        Anim anim;
        public override void InitWorld(TorrevanWorld world)
        {
            base.InitWorld(world);
            InitSticker(ref sticker);
            spawnWorkerDisplayer.InitWorld(world);
        }
        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            spawnWorkerDisplayer.InitEntity(entity);
            // The UI displayer is fetched only once, so a reused displayer keeps its UI child,
            // which is bound to the new entity below.
            if(!buildingUiDisplayer)
				buildingUiDisplayer = (BuildingUiDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_BASE_FIELD);
            buildingUiDisplayer.InitEntity(entity);
            // SetParent also resets the local scale and position, so the UI sits at this object's
            // origin.
            buildingUiDisplayer.SetParent(transform);
            buildingUiDisplayer.gameObject.SetActive(true);
        }
        public override void UpdateDisplay()
        {
            CellPosData cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);
            Unity.Mathematics.float2 center = cellPosData.Center;
            Vector2 stickPos = torrevanWorld.grid.NormalizedPositionToStickPosition(center);
            sticker.SetPosition(stickPos);
            sticker.SetRotation(Vector2.up);
            spawnWorkerDisplayer.UpdateDisplay();
            buildingUiDisplayer.UpdateDisplay();
            // UpdateDisplay may run every frame, so this must not restart idle. PlayAnim skips a
            // state that is already playing, and a running born or spawn clip is left intact.
            if (anim != Anim.Drop && anim != Anim.Spawn)
                PlayAnim(Anim.Producing);
        }
        /// <summary>
        /// Clearing anim first gets past the same-state check in PlayAnim, so the current clip
        /// restarts from frame zero and elapsed goes back to zero.
        /// </summary>
        public void ReplayAnim()
        {
            Anim tmpAnim = anim;
            anim = Anim.Null;
            PlayAnim(tmpAnim);
        }
        void PlayAnim(Anim anim)
        {
            if (this.anim == anim)
                return;
            this.anim = anim;
            string animName = null;
            switch (anim)
            {
                case Anim.Drop:
                    animName = "AM_Born";
                    break;
                case Anim.Producing:
                    animName = "AM_Idle";
                    break;
                case Anim.Spawn:
                    animName = "AM_Open";
                    break;
            }
            // The clip length found by name becomes the timer that LateUpdate waits out; if no
            // clip has that name, duration keeps its previous value.
            elapsed = 0;
            foreach (var item in animator.runtimeAnimatorController.animationClips)
            {
                if (animName == item.name)
                {
                    duration = item.length;
                    break;
                }
            }
 
            // Anim.Null maps to no clip name, so it only records the state and leaves the animator
            // alone.
            if (!string.IsNullOrEmpty(animName))
            {
                // Layer -1 with normalized time 0 starts the state from its beginning even if it
                // is already playing.
                animator.Play(animName, -1, 0f);
            }
        }
        private void LateUpdate()
        {
            if (!IsWorldPlaying())
                return;
            BaseFieldData baseFieldData = torrevanWorld.entityManager.GetComponentData<BaseFieldData>(entity);
            // The flag is written back as false so each set flag plays the born clip once, and
            // anim is cleared so the clip restarts even when Drop is already current.
            if (baseFieldData.playBornAnimFlag)
            {
                baseFieldData.playBornAnimFlag = false;
                torrevanWorld.entityManager.SetComponentData<BaseFieldData>(entity, baseFieldData);
                anim = Anim.Null;
                PlayAnim(Anim.Drop);
            }
            // This is checked after the born flag, so if both flags are set in the same frame the
            // open clip replaces the born clip.
            if (baseFieldData.isSpawnedSupplyThisFrame)
            {
                baseFieldData.isSpawnedSupplyThisFrame = false;
                torrevanWorld.entityManager.SetComponentData<BaseFieldData>(entity, baseFieldData);
                anim = Anim.Null;
                PlayAnim(Anim.Spawn);
            }
            // Example: for an open clip 1.2 s long at 60 fps, elapsed passes 1.2 after about 72
            // frames, and then idle plays.
            if (anim == Anim.Drop || anim == Anim.Spawn)
            {
                elapsed += Time.deltaTime;
                if (elapsed >= duration)
                {
                    PlayAnim(Anim.Producing);
                }
            }
        }

        float elapsed;
        float duration;
        enum Anim {
            Null,
            Drop,
            Producing,
            Spawn
        } 
    }
}
