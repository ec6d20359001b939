using System.Collections.Generic;
using Torrevan.Data.Enum;
using Unity.Entities;

namespace Torrevan.ECS
{
    [UpdateAfter(typeof(InitGridSystem))]
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class InitStageSystem : TorrevanSystem
    {
        private readonly List<Entity> checkPointEntityList = new List<Entity>();

        void Init_LambdaJob0(
            Entity entity, 
            ref BuildingData buildingData,
            ref TimerData timerData,
            ref LevelData levelData,
            in EntityTypeData entityTypeData,
            in CellPosData cellPosData
            )
        {
            // Only buildings with saved progress at this cell are restored; others keep their
            // defaults.
            if (torrevanWorld.playerData.storageBuildingDatas.TryGetValue(cellPosData.Position, out Unity.Mathematics.float3 storedData))
            {
                // Slot 0 is a fraction of the timer, e.g. 0.5 with duration 10 resumes at 5
                // elapsed.
                timerData.elapsed = storedData[0] * timerData.duration;
                // Slot 1 holds the level and slot 2 the produce state, both stored as floats and
                // cast back.
                levelData.level   = (int)storedData[1];
                if (entityTypeData.entityType == EntityType.MineField)
                {
                    buildingData.produceState = (BuildingData.ProduceState)(int)storedData[2];
                }

                // Gold is recomputed from the restored level rather than saved.
                buildingData.goldCount = torrevanWorld.world.GetExistingSystem<BuildingManuallyUpgradeSystem>().
                    CalculateBuildingGoldCount(entityTypeData.entityType, buildingData.id, levelData.level, Entity.Null);

                UpdateDisplayer(entity);
            }
        }

        protected override void OnUpdate()
        {
        }
    }
}
