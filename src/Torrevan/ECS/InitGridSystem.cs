/*
 * Builds the stage grid when Init is called. It sizes the scene object tagged Grid from the stage
 * layer config and stores the same size on the singleton entity's GridData. It refills that
 * entity's CellData buffer with one entry per cell, binds a cell displayer to each scene cell, and
 * sizes the path finder to match. OnUpdate is empty, so none of this runs per frame.
 */
using Torrevan.Data.Config;
using Torrevan.Data.Enum;
using Torrevan.Display;
using UnityEngine;
using Unity.Entities;

namespace Torrevan.ECS
{
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    public class InitGridSystem : TorrevanSystem
    {
        public void Init()
        {
            GameObject go = GameObject.FindGameObjectWithTag("Grid");
            if (go)
            {
                // The layer height gives the row count and the layer width gives the column count.
                // Both are set before the display's Init runs.
                GridCfgData gridCfgData = torrevanWorld.cfgData.stageCfgData.layers;
                Torrevan.Display.Grid gridDisplayer = go.GetComponent<Torrevan.Display.Grid>();
                gridDisplayer.rowCount = gridCfgData.height;
                gridDisplayer.columnCount = gridCfgData.width;
                gridDisplayer.Init();

                Entity entity = torrevanWorld.singletonEntity;
                gridDisplayer.entity = entity;
                SetComponent(entity, new GridData
                {
                    rowCount    = gridDisplayer.rowCount,
                    columnCount = gridDisplayer.columnCount,
                    entity      = entity
                });

                DynamicBuffer<CellData> cellDataBuffer = EntityManager.GetBuffer<CellData>(entity);
                // The buffer is cleared first, so a repeated Init leaves exactly rowCount ×
                // columnCount entries in row-major order. For example, in a 3 × 4 grid, cell (1,
                // 2) sits at index 1 × 4 + 2 = 6.
                cellDataBuffer.Clear();
                for (int i = 0; i < gridDisplayer.rowCount; i++)
                {
                    for (int j = 0; j < gridDisplayer.columnCount; j++)
                    {
                        CellData cellData = new CellData
                        {
                            row = i,
                            col = j,
                        };

                        cellDataBuffer.Add(cellData);

                        // A displayer is requested for every cell and attached to the scene cell
                        // at the same row and column.
                        CellDisplayer cellDisplayer = torrevanWorld.entityController.GetDisplayer(EntityType.Cell, EntityID.CELL_GRID) as CellDisplayer;
                        Cell cell = gridDisplayer.GetCell(i, j);
                        cellDisplayer.SetCell(cell);
                    }
                }

                // The path finder takes the column count first, then the row count.
                torrevanWorld.pathFinder.SetSize(gridDisplayer.columnCount, gridDisplayer.rowCount);
            }
            else
            {
                Debug.LogError("Cannot find GameObject with tag 'Grid'");
            }
        }

        protected override void OnUpdate() { }
    }
}
