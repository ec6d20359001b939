/*
 * Each frame, plays one gold animation for every GoldAnimData entry held in the buffer on the
 * SingletonTag entity, then empties that buffer. Where the animation starts depends on the source
 * entity's type and the item: the reward icon or the level-up button of a building's UI, or else
 * the displayer's own transform. The update-order attributes place it after the supply, reward and
 * unload systems, so entries they append during a frame are played in that same frame.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Collections;
using Torrevan.ECS;
using Torrevan.Data.Enum;
using Torrevan.UI;

namespace Torrevan.Display
{
    [UpdateAfter(typeof(OpenSupplySystem))]
    [UpdateAfter(typeof(OpenRewardSystem))]
    [UpdateAfter(typeof(UnloadSystem))]
    public class GoldAnimSystem : TorrevanSystem
    {
        [ReadOnly] private EntityQuery singletonTagQuery;
        protected override void OnUpdate()
        {
            // GetSingletonEntity throws unless exactly one entity matches the SingletonTag query.
            Entity entity = singletonTagQuery.GetSingletonEntity();
            DynamicBuffer<GoldAnimData> dynamicBuffer = base.GetBuffer<GoldAnimData>(entity);
            if (dynamicBuffer.Length > 0)
            {
                for (int i = 0; i < dynamicBuffer.Length; i++)
                {
                    GoldAnimData data = dynamicBuffer[i];
                    // Both the entity type and the item ID must match for a UI anchor to be used;
                    // a MineField with CURRENCY_TECH, for example, falls through to the plain
                    // transform branch.
                    if (base.GetComponent<EntityTypeData>(data.entity).entityType == EntityType.MineField && data.itemID == ItemID.CURRENCY_GOLD)
                    {
                        // The cast expects a MineField entity to be shown by a MineFieldDisplayer
                        // and throws InvalidCastException otherwise.
                        MineFieldDisplayer displayer = (MineFieldDisplayer)torrevanWorld.entityController.GetDisplayer(data.entity);
                        GoldAnim.Instance.PlayGoldAnim(displayer.buildingUiDisplayer.rewardIcon.transform.position, data);
                    }
                    else if (base.GetComponent<EntityTypeData>(data.entity).entityType == EntityType.BaseField && data.itemID == ItemID.CURRENCY_TECH)
                    {
                        BaseFieldDisplayer displayer = (BaseFieldDisplayer)torrevanWorld.entityController.GetDisplayer(data.entity);
                        GoldAnim.Instance.PlayGoldAnim(displayer.buildingUiDisplayer.levelUpBt.transform.position, data);
                    }
                    else
                    {
                        DisplayerBase displayer = torrevanWorld.entityController.GetDisplayer(data.entity);
                        GoldAnim.Instance.PlayGoldAnim(displayer.CachedTransform.position, data);
                    }
                }
                // Clearing after the loop means each entry plays exactly once; without it the same
                // animations would replay every frame.
                dynamicBuffer.Clear();
            }
        }

        protected internal override void OnCreateForCompiler()
        {
            base.OnCreateForCompiler();
            singletonTagQuery = GetEntityQuery(ComponentType.ReadOnly<SingletonTag>());
        }
    }
}
