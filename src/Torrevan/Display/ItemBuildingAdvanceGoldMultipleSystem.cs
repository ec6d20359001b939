/*
 * Each frame, drains the BuildingAdvanceGoldMultipleData buffer on the SingletonTag entity and
 * plays the gold-multiple animation from the level-up button of the building that produced each
 * entry. Only MineField and BaseField sources are animated, and entries from any other entity type
 * are dropped. In every case the buffer is cleared once the loop has run. Unlike GoldAnimSystem,
 * this class sets no update-order attribute of its own.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Collections;
using Torrevan.ECS;
using Torrevan.Data.Enum;
using Torrevan.UI;

namespace Torrevan.Display
{
    public class ItemBuildingAdvanceGoldMultipleSystem : TorrevanSystem
    {
        [ReadOnly] private EntityQuery singletonTagQuery;
        protected override void OnUpdate()
        {
            Entity entity = singletonTagQuery.GetSingletonEntity();
            DynamicBuffer<BuildingAdvanceGoldMultipleData> dynamicBuffer = base.GetBuffer<BuildingAdvanceGoldMultipleData>(entity);
            if (dynamicBuffer.Length > 0)
            {
                for (int i = 0; i < dynamicBuffer.Length; i++)
                {
                    BuildingAdvanceGoldMultipleData data = dynamicBuffer[i];
                    // Both building types anchor the effect at levelUpBt. The default case skips
                    // the entry without playing anything, yet it is still removed by the Clear
                    // below.
                    switch (GetEntityType(data.entity))
                    {
                        case EntityType.MineField:
                            {
                                // The cast expects a MineFieldDisplayer for a MineField entity and
                                // throws if the displayer is of another type.
                                MineFieldDisplayer displayer = (MineFieldDisplayer)torrevanWorld.entityController.GetDisplayer(data.entity);
                                GoldAnim.Instance.PlayBuildingAdvanceGoldMultiple(displayer.buildingUiDisplayer.levelUpBt.transform.position, data);
                            }
                            break;
                        case EntityType.BaseField:
                            {
                                BaseFieldDisplayer displayer = (BaseFieldDisplayer)torrevanWorld.entityController.GetDisplayer(data.entity);
                                GoldAnim.Instance.PlayBuildingAdvanceGoldMultiple(displayer.buildingUiDisplayer.levelUpBt.transform.position, data);
                            }
                            break;
                        default:
                            break;
                    }
                }
                // The buffer is emptied after the loop so that every entry plays only once.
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
