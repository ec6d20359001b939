/*
 * Wraps the first graph of an AstarPath component as a grid that is resized to the game map and
 * rescanned on request. Awake caches that graph and sets error-only logging and batched graph
 * updates. Setting isDirty makes LateUpdate run a full Scan on the second frame after it is
 * raised, and Scan clears both the flag and the counter.
 */
using Torrevan.ECS;
using Pathfinding;
using UnityEngine;

namespace Torrevan.PathFinding
{
    public class PathFinder : Display.DisplayerBase
    {
        public bool isDirty;
        int scanDelay;
        public AstarPath aStarPath;
        GridGraph gridGraph;

        private void Awake()
        {
            if (aStarPath == null)
            {
                aStarPath = GetComponent<AstarPath>();
            }

            gridGraph = (GridGraph)aStarPath.graphs[0];
            aStarPath.logPathResults = PathLog.OnlyErrors;
            aStarPath.batchGraphUpdates = true;
        }

        public override void InitWorld(TorrevanWorld world)
        {
            torrevanWorld = world;
            
        }
        
        public void SetSize(int width, int height)
        {
            // Centers the grid on the map's cells: for a width of 10 the center x is 4.5, midway
            // between cell 0 and cell 9.
            gridGraph.center = new Vector2(width / 2f - 0.5f, height / 2f - 0.5f);
            gridGraph.SetDimensions(width, height, gridGraph.nodeSize);
        }

        public void Scan()
        {
            isDirty = false;
            scanDelay = 0;
            gridGraph.Scan();
        }

        public void UpdateGraphs(Bounds bounds)
        {
            aStarPath.UpdateGraphs(bounds);
        }

        private void LateUpdate()
        {
            if (isDirty)
            {
                // The counter reaches 2 on the second LateUpdate with isDirty set, so any further
                // dirty marks in between add no extra scan.
                if (++scanDelay >= 2)
                {
                    Scan();
                }
            }
        }
    }
}
