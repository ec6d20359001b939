/*
 * Shows a mine well with a pooled remaining-time element and an unlock button, both parented under
 * it. The button stays hidden until UpdateDisplay sees MineWellsData in ReadyToOpen. It then swaps
 * the timer for the button and plays AM_Keep. OnClick opens a ready well, writes the state back
 * and queues a mine field spawn for this entity through SpawnMineFieldSystem.
 */
using UnityEngine;
using Torrevan.UI;
using Torrevan.ECS;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.Display
{
    /// <summary>
    /// 矿井
    /// </summary>
    public class MineWellsDisplayer : DisplayerBase
    {
        public Sticker sticker;
        
        private RemainTimeDisplayer remainTimeDisplayer;
        
        private DisplayerBase unlockButton;
        
        public Animator animator;

        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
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
            
            if (!remainTimeDisplayer)
            {
                remainTimeDisplayer = (RemainTimeDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.UIElement,
                    EntityID.UI_ELEMENT_MINEFIELD_REMAIN_TIME);
                // Fetched and parented only on the first init. Later inits only rebind it.
                remainTimeDisplayer.SetParent(CachedTransform);
            }
            
            remainTimeDisplayer.InitEntity(entity);
            
            if (!unlockButton)
            {
                unlockButton = torrevanWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_BUILDING_UNLOCK_BUTTON);
                // Passing false keeps the button's local position, rotation and scale under the
                // well.
                unlockButton.CachedTransform.SetParent(CachedTransform, false);
            }
            
            // Hidden on every init until ReadyToOpen is seen.
            unlockButton.gameObject.SetActive(false);
        }

        public override void UpdateDisplay()
        {
            CellPosData cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);
            var pos = cellPosData.Center;
            Vector2 p = torrevanWorld.grid.NormalizedPositionToStickPosition(pos);
            sticker.SetPosition(p);
            
            sticker.SetRotation(Vector2.up);

            var mineWellsData = torrevanWorld.entityManager.GetComponentData<MineWellsData>(entity);
            if (mineWellsData.state == MineWellsData.State.ReadyToOpen)
            {
                // The button's active flag marks the switch as done, so the timer hide and AM_Keep
                // happen once, not on every update.
                if (!unlockButton.gameObject.activeSelf)
                {
                    unlockButton.gameObject.SetActive(true);
                    remainTimeDisplayer.gameObject.SetActive(false);
                    
                    animator.Play("AM_Keep");
                }
            }
            
            // The level text is refreshed on every update, whether or not the timer is shown.
            remainTimeDisplayer.UpdateLevel();
        }
        
        private void LateUpdate()
        {
            // Stops refreshing once the ready switch has hidden the timer.
            if (remainTimeDisplayer && remainTimeDisplayer.gameObject.activeSelf)
            {
                remainTimeDisplayer.UpdateDisplay();
            }
        }

        public void OnClick()
        {
            var mineWellsData = torrevanWorld.entityManager.GetComponentData<MineWellsData>(entity);
            if (mineWellsData.state == MineWellsData.State.ReadyToOpen)
            {
                mineWellsData.state = MineWellsData.State.Open;
                torrevanWorld.entityManager.SetComponentData(entity, mineWellsData);
                torrevanWorld.world.GetExistingSystem<SpawnMineFieldSystem>().AppendSpawnMineFieldData(entity, false);
            }
            else
            {
                // Every state other than ReadyToOpen shows this tip.
                UIMgr.Instance.ShowTip(TipType.MineWellsLocked);
            }
        }
    }
}
