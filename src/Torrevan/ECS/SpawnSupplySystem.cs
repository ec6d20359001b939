/*
 * Places queued supply drops on the grid. OnUpdate takes SpawnSupplyData requests in queue order,
 * finds each one a free cell, copies the request's content onto the entity's SupplyData and
 * occupies the cell. A supply spawned while time is being skipped starts Idle. Otherwise it starts
 * Born with its timer running for bornDuration, and SupplyStateTimerSystem later turns it Idle.
 * The cell search tries a specified cell first, then empty cells above the base field, then the
 * base field's row and those below it.
 */
using Unity.Entities;
using Unity.Collections;
using Torrevan.Data.Enum;
using Unity.Transforms;
using UnityEngine;
using Torrevan.DataReport;
using Unity.Mathematics;

namespace Torrevan.ECS
{
    public class SpawnSupplySystem : TorrevanSystem
    {
        protected override void OnUpdate()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            SkipTimeFlagData skipTimeFlagData = GetComponent<SkipTimeFlagData>(singletonEntity);
            DynamicBuffer<SpawnSupplyData> supplyDatas = EntityManager.GetBuffer<SpawnSupplyData>(singletonEntity);//出兵列表实时刷新
            while (supplyDatas.Length > 0)
            {
                // Unlike the other spawn systems, this one is first-in first-out and always takes
                // index 0.
                const int index = 0;
                SpawnSupplyData spawnSupplyData = supplyDatas[index];
                CellData cell = GetSupplyBornCellData(spawnSupplyData);
                // With no free cell, the head request and every request behind it stay queued for
                // a later update; nothing is dropped here.
                if (!cell.IsValid)
                {
                    break;
                }

                Entity entity = torrevanWorld.entityController.GetEntity(EntityType.Supply, spawnSupplyData.displayerId);
                SupplyData supplyData = GetComponent<SupplyData>(entity);
                supplyData.displayerId = spawnSupplyData.displayerId;
                supplyData.contentEntityType = spawnSupplyData.contentEntityType;
                supplyData.contentEntityId = spawnSupplyData.contentEntityId;
                supplyData.contentEntityLevel = spawnSupplyData.contentEntityLevel;
                supplyData.contentCount = spawnSupplyData.contentCount;
                // bornDuration is whatever the entity's existing SupplyData already holds; this
                // copy only overwrites the content fields and the state.
                supplyData.state = skipTimeFlagData.isCurrentFrameSkippingTime ? SupplyData.State.Idle : SupplyData.State.Born;
                EntityManager.SetComponentData(entity, supplyData);
                if(supplyData.state== SupplyData.State.Born)
                {
                    EntityManager.SetComponentData(entity, new TimerData()
                    {
                        enabled = true,
                        elapsed = 0,
                        duration = supplyData.bornDuration
                    });
                }
                AddCellData(entity, cell, true);
                UpdateDisplayer(entity);
                supplyDatas = EntityManager.GetBuffer<SpawnSupplyData>(singletonEntity);
                supplyDatas.RemoveAt(index);
            }
        }

        /// <summary>
        /// Returns the first empty cell, scanning row by row and left to right within each row.
        /// With base row 3, 10 rows, stage top row 6 and 5 columns, rows 4 and 5 (indices 20 to 29)
        /// are tried first, then rows 3, 2, 1 and 0. If nothing is empty, it returns a cell with
        /// row and col of -1.
        /// </summary>
        public CellData GetSupplyBornCellData()
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            StageData stageData = GetComponent<StageData>(singletonEntity);
            GridData gridData = GetComponent<GridData>(singletonEntity);
            var datas = EntityManager.GetBuffer<CellData>(singletonEntity);
            Entity baseFieldEntity = GetSingletonEntity<BaseFieldData>();
            int BaseFieldTopRow = GetComponent<CellPosData>(baseFieldEntity).row + 1;//优先查找基地上方
            int topRow = stageData.currentStageRowTop;
            // The upward search runs only if the row above the base is on the grid, and it stops
            // below currentStageRowTop.
            if (BaseFieldTopRow < gridData.rowCount)
            {
                for (int r = BaseFieldTopRow; r < topRow; r++)
                {
                    for (int c = 0; c < gridData.columnCount; c++)
                    {
                        int index = r * gridData.columnCount + c;
                        CellData cellData = datas[index];
                        if (cellData.IsEmpty())
                        {
                            return cellData;
                        }
                    }
                }
            }
            // The fallback starts at the base field's own row, clamped to the last grid row, and
            // walks down to row 0.
            BaseFieldTopRow = math.min(BaseFieldTopRow-1, gridData.rowCount - 1);
            for (int r = BaseFieldTopRow; r >= 0; r--)
            {
                for (int c = 0; c < gridData.columnCount; c++)
                {
                    int index = r * gridData.columnCount + c;
                    // An index past the cell buffer ends only that row's scan; the next lower row
                    // is still tried.
                    if(index>= datas.Length)
                    {
                        break;
                    }
                    CellData cellData = datas[index];
                    if (cellData.IsEmpty())
                    {
                        return cellData;
                    }
                }
            }
            return new CellData() { row = -1, col = -1 };
        }
        public CellData GetSupplyBornCellData(SpawnSupplyData spawnSupplyData)
        {
            Entity singletonEntity = GetSingletonEntity<SingletonTag>();
            GridData gridData = GetComponent<GridData>(singletonEntity);
            var datas = EntityManager.GetBuffer<CellData>(singletonEntity);
            // A specified cell is used only if it is valid and empty. Otherwise the failure is
            // logged and the normal search picks another cell, so the supply still spawns if any
            // cell is free.
            if (spawnSupplyData.isPlaceInSpecifiedCell)
            {
                CellData cellData = gridData.GetCellData(datas, spawnSupplyData.row, spawnSupplyData.col);
                if (cellData.IsValid && cellData.IsEmpty())
                {
                    return cellData;
                }
                else
                {
                    Debug.LogError($"Spawn supply in specified cell fail, cell:{cellData} entity:{cellData.entity}");
                }
            }
            return GetSupplyBornCellData();
        }
    }
}
