/*
 * Shows a single shared "mergeable" effect at an entity whose MergeData state is MergeTo. The
 * effect shows the next level and plays the MergeSuccess animation. When no entity is in that
 * state, the effect is hidden. The system runs after DragWorkerSystem and before MergeSystem, so
 * it reads MergeData between those two. Because there is only one effect object, when several
 * entities are in MergeTo in the same frame, the last one iterated decides where the effect is
 * placed.
 */
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Torrevan.UI;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

namespace Torrevan.Display
{
    [UpdateAfter(typeof(DragWorkerSystem))]
    [UpdateBefore(typeof(MergeSystem))]
    public class MergeEffectDisplaySystem : TorrevanSystem
    {
        Entity lastHoverWorkerEntity;
        MergeEffectDisplayer mergeableEffect;
        DragWorkerSystem dragWorkerSystem;

        protected override void OnCreate()
        {
            base.OnCreate();

            dragWorkerSystem = World.GetExistingSystem<DragWorkerSystem>();
        }

        /// <summary>
        /// Fetches the effect displayer lazily and calls InitWorld only when it is fetched. On each
        /// call it then makes the effect visible, sticks it at the hovered entity's current
        /// position and faces it along Vector2.up.
        /// </summary>
        void SetupMergeableEffectPosition(Entity hoverEntity)
        {
            // This uses Unity's object truth test, so a destroyed displayer counts as missing and
            // a new one is fetched.
            if (!mergeableEffect)
            {
                mergeableEffect = (MergeEffectDisplayer)torrevanWorld.entityController.GetDisplayer(EntityType.Effect, EntityID.EFFECT_MERGEABLE);
                mergeableEffect.InitWorld(torrevanWorld);
            }
            mergeableEffect.SetVisible(true);

            DisplayerBase displayerBase = torrevanWorld.entityController.GetDisplayer(hoverEntity);
            mergeableEffect.sticker.Stick(displayerBase.CachedTransform.position);
            mergeableEffect.sticker.SetRotation(Vector2.up);
        }

        /// <summary>
        /// Static helper that builds a query for entities with both MergeData and LevelData, so
        /// other systems can create the same query on themselves.
        /// </summary>
        public static EntityQuery GetMergeDataEntityQuery(ComponentSystemBase componentSystem)
        {
            return componentSystem.GetEntityQuery(new EntityQueryDesc[]
            {
                new EntityQueryDesc()
                {
                    All = new ComponentType[]
                    {
                        ComponentType.ReadOnly<MergeData>(),
                        ComponentType.ReadOnly<LevelData>()
                    }
                }
            });
        }

        protected override unsafe void OnUpdate()
        {
            bool isShowingMergeSuccessEffect = false;
            // WithoutBurst and Run keep the lambda on the main thread. It must stay there because
            // it calls managed displayers and writes the captured local flag.
            Entities.WithAll<MergeData>().WithAll<LevelData>().WithoutBurst().ForEach((Entity entity, in MergeData mergeData, in LevelData levelData) =>
            {
                if (mergeData.state == MergeData.State.MergeTo)
                {
                    SetupMergeableEffectPosition(entity);
                    // The effect shows the level that will result from the merge; a level 2 entity
                    // shows 3.
                    mergeableEffect.SetLevel(levelData.level + 1);
                    mergeableEffect.PlayAnim(MergeEffectDisplayer.Anim.MergeSuccess);
                    isShowingMergeSuccessEffect = true;
                }
            })
            .Run();
            // Hidden once no entity is in MergeTo; a running MergeSuccess finishes first.
            if (!isShowingMergeSuccessEffect && mergeableEffect)
                mergeableEffect.SetVisible(false);
        }
    }
}
