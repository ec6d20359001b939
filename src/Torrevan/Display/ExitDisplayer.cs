/*
 * Shows the exit entity and drives it from its ECS ExitData state. InitEntity fetches a
 * remaining-time element and an exit button once from the entity controller and parents them under
 * uiAnchor, or this transform when uiAnchor is unset. UpdateDisplay places the sticker at the
 * entity's cell center. Each LateUpdate maps the ExitData state to an Anim, and PlayAnim acts only
 * on a change, toggling the timer, button and renderer node and playing sounds. OnClick is the
 * only code in this class that writes ExitData: it moves Ready to StartLaunch once PassStageData
 * allows it.
 */
using UnityEngine;
using Fenleno.Utils;
using Torrevan.UI;
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using Unity.Collections;
using Random = Unity.Mathematics.Random;
using Unity.Mathematics;
using Fenleno.Audio;
using Torrevan.Audio;

namespace Torrevan.Display
{
    /// <summary>
    /// 太空舱  
    /// </summary>
    public class ExitDisplayer : DisplayerBase
    {
        public Sticker sticker;
        public Animator animator;
        public GameObject rendererNode;
        public GameObject launchEffectNode;
        /// <summary>
        /// Last state passed to PlayAnim. It starts as Null, so the first PlayAnim with Idle, Ready
        /// or Go always runs.
        /// </summary>
        private Anim anim;

        private RemainTimeDisplayer remainTimeDisplayer;
        
        private DisplayerBase unlockButton;

        /// <summary>
        /// Local position of the exit button under its parent, applied once when the button is
        /// first fetched.
        /// </summary>
        public Vector3 unloadButtonOffset;
        public Transform uiAnchor;
        
        /// <summary>
        /// Roots whose renderers are offered for static batching. A null or empty array gives no
        /// renderers and marks nothing static.
        /// </summary>
        public GameObject[] staticBatchingNodes;

        public enum Anim
        {
            Null,
            Idle,
            Ready,
            Go,
        }

        private void Awake()
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Gathers renderers from the nodes, inactive ones included. A single node is read
        /// directly, and several are merged into one array. Returns null when the array is null or
        /// empty.
        /// </summary>
        public override Renderer[] GetStaticBatchingRenderers()
        {
            if (staticBatchingNodes is
                {
                    Length: > 0
                })
            {
                if (staticBatchingNodes.Length == 1 && staticBatchingNodes[0])
                {
                    return staticBatchingNodes[0].GetComponentsInChildren<Renderer>(true);
                }
                else
                {
                    var list = new System.Collections.Generic.List<Renderer>();
                    foreach (var node in staticBatchingNodes)
                    {
                        list.AddRange(node.GetComponentsInChildren<Renderer>(true));
                    }
                    return list.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Marks each node's whole hierarchy static. Does nothing when the array is null or empty.
        /// </summary>
        public override void SetStaticRecursively()
        {
            if (staticBatchingNodes is
                {
                    Length: > 0
                })
            {
                foreach (var node in staticBatchingNodes)
                {
                    Tool.SetStaticRecursively(node.transform, true);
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

            // The timer and button are fetched only once and then kept, so re-initialising for
            // another entity only rebinds them.
            if (!remainTimeDisplayer)
            {
                remainTimeDisplayer = (RemainTimeDisplayer)torrevanWorld.entityController
                    .GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_REMAIN_TIME);
                // Parented before InitEntity runs, because RemainTimeDisplayer.InitEntity places
                // itself relative to its parent.
                remainTimeDisplayer.SetParent(uiAnchor? uiAnchor: transform);
            }

            remainTimeDisplayer.InitEntity(entity);
            
            if (!unlockButton)
            {
                unlockButton = torrevanWorld.entityController.GetDisplayer(EntityType.UIElement,
                    EntityID.UI_ELEMENT_BUILDING_EXIT_BUTTON);
                
                // Passing false keeps the button's local values, so the offset set below is
                // measured from the anchor.
                unlockButton.CachedTransform.SetParent(uiAnchor ? uiAnchor : CachedTransform, false);
                unlockButton.CachedTransform.localPosition = unloadButtonOffset;
            }
            // Hidden on every init. Only PlayAnim(Ready) shows it.
            unlockButton.gameObject.SetActive(false);
        }

        public override void UpdateDisplay()
        {
            var cellPosData = torrevanWorld.entityManager.GetComponentData<CellPosData>(entity);
            float2 pos = cellPosData.Center;
            // The cell center is converted to sticker space by the grid.
            Vector2 p = torrevanWorld.grid.NormalizedPositionToStickPosition(pos);
            sticker.SetPosition(p);
            sticker.SetRotation(Vector2.up);
            
            remainTimeDisplayer.UpdateLevel();
        }
        
        /// <summary>
        /// Runs every frame, but PlayAnim ignores repeats, so only a state change has an effect.
        /// StartLaunch and Launching share Go.
        /// </summary>
        private void LateUpdate()
        {
            if (!IsWorldPlaying())
            {
                return;
            }

            var exitData = torrevanWorld.entityManager.GetComponentData<ExitData>(entity);
            switch (exitData.state)
            {
                case ExitData.State.NotReady:
                    PlayAnim(Anim.Idle);
                    break;
                case ExitData.State.Ready:
                    PlayAnim(Anim.Ready);
                    break;
                case ExitData.State.StartLaunch:
                case ExitData.State.Launching:
                    PlayAnim(Anim.Go);
                    break;
            }
            
            // The timer refreshes only while it is active. PlayAnim hides it for Ready.
            if (remainTimeDisplayer && remainTimeDisplayer.gameObject.activeSelf)
            {
                remainTimeDisplayer.UpdateDisplay();
            }
        }

        /// <summary>
        /// Only Ready reacts. NotReady and any other state do nothing.
        /// </summary>
        public void OnClick()
        {
            var exitData = torrevanWorld.entityManager.GetComponentData<ExitData>(entity);
            switch (exitData.state)
            {
                case ExitData.State.NotReady:
                    break;
                case ExitData.State.Ready:
                    var passStageData = torrevanWorld.entityManager.GetComponentData<PassStageData>(entity);
                    // A NotReady pass-stage state blocks launching and shows a tip. The state is
                    // left unchanged, so the player can tap again.
                    if (passStageData.state == PassStageData.State.NotReady)
                    {
                        UIMgr.Instance.ShowTip(TipType.OpenExitWhileNotAllMineWellsUnlocked);
                        break;
                    }
                    
                    // GetComponentData returns the struct by value, so the changed copy must be
                    // written back with SetComponentData.
                    exitData.state = ExitData.State.StartLaunch;
                    torrevanWorld.entityManager.SetComponentData(entity, exitData);
                    break;
            }
        }

        /// <summary>
        /// Applies an animation state once. A repeat of the current state returns early, so the
        /// Ready sound plays once per entry. The object is reactivated first so that Idle and Ready
        /// show again after Go has hidden it.
        /// </summary>
        public void PlayAnim(Anim anim)
        {
            if (this.anim == anim)
            {
                return;
            }

            this.anim = anim;
            gameObject.SetActive(true);

            string name = null;
            switch (anim)
            {
                case Anim.Idle:
                    if (rendererNode)
                    {
                        rendererNode.gameObject.SetActive(true);
                    }
                    remainTimeDisplayer.gameObject.SetActive(true);
                    unlockButton.gameObject.SetActive(false);

                    name = "AM_Rocket_Stay";
                    break;
                case Anim.Ready:
                    if (rendererNode)
                    {
                        rendererNode.gameObject.SetActive(true);
                    }
                    remainTimeDisplayer.gameObject.SetActive(false);
                    unlockButton.gameObject.SetActive(true);
                
                    name = "AM_Rocket_Stay";
                
                    AudioMgr.Instance.PlaySound(AudioID.SOUND_EXIT_READY); 

                    break;
                case Anim.Go:
                    // Go hides the whole exit and sets no clip name, so the animator is not
                    // called. An inactive object also gets no LateUpdate.
                    gameObject.SetActive(false);
                    
                    AudioMgr.Instance.PlaySound(AudioID.SOUND_EXIT_START_LAUNCH);
                    break;
            }

            if (!string.IsNullOrEmpty(name))
            {
                animator.Play(name);
            }
        }
    }
}
