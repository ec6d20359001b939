/*
 * Shows a mine entity on the planet grid through its PlanetGridElement and a pooled remaining-time
 * element. InitEntity binds both to the entity and orders the child renderers by distance to the
 * main camera. UpdateDisplay refreshes the grid cell and the level text. LateUpdate refreshes the
 * timer and, while MineData is Dying, places a blast or broken effect at the mine according to its
 * type. OnRecycle plays a blast sound and places a broken effect before the base recycling.
 */
using System.Collections.Generic;
using UnityEngine;
using Torrevan.UI;
using Torrevan.Data;
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Unity.Entities;
using Unity.Mathematics;
using Fenleno.Audio;
using Torrevan.Audio;

namespace Torrevan.Display
{
    [RequireComponent(typeof(PlanetGridElement))]
    public class MineDisplayer : DisplayerBase
    {
        public PlanetGridElement gridElement;

        private RemainTimeDisplayer remainTimeDisplayer;
        
        /// <summary>
        /// Static caches shared by every MineDisplayer. Clear empties both.
        /// </summary>
        private static readonly Dictionary<Material, int> materialSortingLayerDict = new Dictionary<Material, int>();
        private static readonly Dictionary<int, int> sortingLayerCalcDict = new Dictionary<int, int>();

        private List<Renderer> renderers;
        
        /// <summary>
        /// Resets the shared caches for all instances at once.
        /// </summary>
        public static void Clear()
        {
            materialSortingLayerDict.Clear();
            sortingLayerCalcDict.Clear();
        }
        
        private void Awake()
        {
            if (gridElement == null)
            {
                gridElement = GetComponent<PlanetGridElement>();
            }

            if (renderers == null)
            {
                // Collected once, inactive children included, and reused across entities.
                renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
            }
        }

        public override void InitEntity(Entity entity)
        {
            base.InitEntity(entity);
            gridElement.Init(this);

            if (!remainTimeDisplayer)
            {
                remainTimeDisplayer = (RemainTimeDisplayer) torrevanWorld.entityController.GetDisplayer(EntityType.UIElement, EntityID.UI_ELEMENT_REMAIN_TIME);
                // Fetched and parented only on the first init. Later inits just rebind it to the
                // new entity.
                remainTimeDisplayer.SetParent(transform);
            }
            remainTimeDisplayer.InitEntity(entity);
            
            if (renderers is {Count: > 0})
            {
                Vector3 cameraPos = Camera.main.transform.position;
                // Nearest renderer first, by squared distance to the main camera. For example,
                // squared distances 9 and 4 swap so the 4 comes first. The sort is redone on each
                // InitEntity from the camera's current position.
                renderers.Sort((renderer1, renderer2) => Vector3.SqrMagnitude(renderer1.transform.position - cameraPos).CompareTo(Vector3.SqrMagnitude(renderer2.transform.position - cameraPos)));
            }
        }

        public override void UpdateDisplay()
        {
            gridElement.UpdateCell(true);

            gridElement.sticker.SetRotation(Vector2.up);
            // The level comes from the timer's LevelData lookup on the same entity.
            remainTimeDisplayer.levelText.text = remainTimeDisplayer.GetLevel().ToString();
            
            base.UpdateDisplay();
        }

        private void LateUpdate()
        {
            if (remainTimeDisplayer && remainTimeDisplayer.gameObject.activeSelf)
            {
                remainTimeDisplayer.UpdateDisplay();
            }
            
            var mineData = torrevanWorld.entityManager.GetComponentData<MineData>(entity);
            if (mineData.state == MineData.State.Dying)
            {
                // The effect position is taken from the displayer that the controller returns for
                // this entity.
                Vector3 pos = torrevanWorld.entityController.GetDisplayer(entity).transform.position;
                var mineType = mineData.mineType;
                // Mine types not listed here get no effect.
                switch (mineType)
                {
                    case MineType.Norma:
                        var effect = torrevanWorld.entityController.GetDisplayer(EntityType.Effect, EntityID.EFFECT_MINE_BLAST);
                        effect.transform.position = pos;
                        break;
                    case MineType.SmallTech:
                    case MineType.BigTech:
                    case MineType.SmallDiamond:
                    case MineType.BigDiamond:
                        var rewardEffect =
                            torrevanWorld.entityController.GetDisplayer(EntityType.Effect, EntityID.EFFECT_MINETECH_BROKEN);
                        rewardEffect.transform.position = pos;
                        break;
                }
            }
        }

        public override void OnRecycle()
        {
            AudioMgr.Instance.PlaySound(AudioID.SOUND_MINE_BLAST);   

            var displayer = torrevanWorld.entityController.GetDisplayer(EntityType.Effect, EntityID.EFFECT_MINE_BROKEN);
            // The effect is placed before base.OnRecycle runs.
            displayer.CachedTransform.position = CachedTransform.position;
            
            base.OnRecycle();
        }
    }
}
