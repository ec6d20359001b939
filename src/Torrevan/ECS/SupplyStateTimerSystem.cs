/*
 * Applies each supply's timer outcome on the main thread, before supplies are spawned and opened
 * in the same update. A supply in TryOpen releases its grid cell. When a timer reaches TimeUp, it
 * is stopped and rewound; a Born supply then becomes Idle and is redrawn, and an Opening supply is
 * recycled.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Collections;

namespace Torrevan.ECS
{
    [UpdateBefore(typeof(SpawnSupplySystem))]//优先空出的基地上方格子给新出兵力
    [UpdateBefore(typeof(OpenSupplySystem))]
    public class SupplyStateTimerSystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            // WithoutBurst and Run keep the body on the main thread, since it calls managed system
            // methods.
            Entities.ForEach((Entity entity, ref SupplyData supplyData, ref TimerData timerData) =>
            {
                CheckBackToDock(entity, ref supplyData, ref timerData);
            }).WithoutBurst().Run();
        }

        private void CheckBackToDock(Entity entity, ref SupplyData supplyData, ref TimerData timerData)
        {
            if (supplyData.state == SupplyData.State.TryOpen)
            {
                CellData cell = GetCellData(entity);
                // The cell is cleared only if it still points at this supply, so another entity
                // placed there is left alone; the supply entity itself keeps existing.
                if (cell.entity == entity)
                {
                    SetCellDataEntity(cell, Entity.Null);
                }
            }
            if (timerData.state == TimerState.TimeUp)
            {
                // Back to 0, as OpenSupplySystem's Enable(openDuration) keeps the elapsed time.
                timerData.Disable();
                timerData.elapsed = 0;
                if (supplyData.state == SupplyData.State.Born)
                {
                    supplyData.state = SupplyData.State.Idle;
                    UpdateDisplayer(entity);
                }
                else if (supplyData.state == SupplyData.State.Opening)
                {
                    // An Opening supply whose timer has expired is recycled as a whole entity.
                    torrevanWorld.entityController.RecycleEntity(entity);
                }
            }
        }
    }
}
