/*
 * Builds a rectangular lattice of cells in stick coordinates, the 2D space stickers use: polar
 * coordinates on a planet, or the x/z of a nav-mesh point. The lattice comes from three anchor
 * stickers that mark the origin and the end of each axis. Init derives one stick-space step per
 * column and per row, fills a row-major cell array and caches the anchor world positions. In the
 * editor, gizmo drawing re-runs Init whenever an anchor moves or a count changes. Conversions go
 * from world position to stick position to a fractional (column,row) position and back, with
 * columns centred on the origin.
 */
using Torrevan.Data;
using System;
using Unity.Entities;
using UnityEngine;
using UnityEngine.AI;

namespace Torrevan.Display
{
    public class Grid : MonoBehaviour
    {
        public Planet planet;
        public StickType stickType;

        public Sticker originAnchor;  // (0,0)
        public Sticker xAxisAnchor;  // (1,0)
        public Sticker yAxisAnchor;  // (0,1)

        /// <summary>
        /// Number of cells between the origin and the matching axis anchor. Zero or less makes Init
        /// fall back to columnCount.
        /// </summary>
        public float xAxisAnchorCellCount;
        public float yAxisAnchorCellCount;

        public Mesh gizmoMesh;
        public float gizmoCellSize;

        /// <summary>
        /// World positions of the axis anchors at the last Init; CheckReinit compares the live
        /// transforms against them.
        /// </summary>
        private Vector3 xAxisAnchorPos;
        private Vector3 yAxisAnchorPos;


        public int rowCount;
        public int columnCount;

        public Cell[] cells;
        /// <summary>
        /// Dimensions of the last build; a mismatch with rowCount or columnCount triggers a
        /// rebuild.
        /// </summary>
        private int lastRowCount;
        private int lastColCount;


        // normalized grid info
        private Vector2 originPos;  // (0,0)
        /// <summary>
        /// Stick-space step of one column (right) and one row (forward), both set by Init.
        /// </summary>
        public Vector2 right;
        public Vector2 forward;
        /// <summary>
        /// Recomputed on every Init, so they are not serialized.
        /// </summary>
        [NonSerialized] public Vector3 worldOriginPos;
        [NonSerialized] public Vector3 worldRight;
        [NonSerialized] public Vector3 worldForward;
        [NonSerialized] public Vector3 worldUp;

        /// <summary>
        /// Squared step lengths, used as divisors when projecting onto right and forward.
        /// </summary>
        private Vector2 cellSizeSquare;
        private Vector2 cellSize;


        // for ecs
        public Entity entity;

        private void Awake()
        {
            Init();
        }

        public void Init()
        {
            // Missing anchors are looked up under the object tagged Planet, at GridAnchors/O with
            // children X and Y. All three are assigned only when both children exist.
            if (!originAnchor || !xAxisAnchor || !yAxisAnchor)
            {
                var planetGO = GameObject.FindWithTag("Planet");
                if (planetGO)
                {
                    var gridGO = planetGO.transform.Find("GridAnchors/O");
                    if (gridGO)
                    {
                        var xAxisGO = gridGO.Find("X");
                        var yAxisGO = gridGO.Find("Y");

                        if (xAxisGO && yAxisGO)
                        {
                            originAnchor = gridGO.GetComponent<Sticker>();
                            xAxisAnchor = xAxisGO.GetComponent<Sticker>();
                            yAxisAnchor = yAxisGO.GetComponent<Sticker>();
                        }
                    }
                }
            }

            // Without all three anchors, the grid is not built and cells keeps its previous value.
            if (!originAnchor || !xAxisAnchor || !yAxisAnchor)
            {
                return;
            }

            // Example: an x anchor 10 stick units from the origin with a count of 5 gives a 2-unit
            // column step.
            float xAxisCellCount = xAxisAnchorCellCount > 0 ? xAxisAnchorCellCount : columnCount;
            float yAxisCellCount = yAxisAnchorCellCount > 0 ? yAxisAnchorCellCount : columnCount;

            // init normalized grid
            originPos = originAnchor.GetPosition();

            var xAxisPos = xAxisAnchor.GetPosition();
            // Example: origin (0,0), x anchor (10,0) and 5 cells give right = (2,0).
            right = (xAxisPos - originPos) / xAxisCellCount;

            var yAxisPos = yAxisAnchor.GetPosition();
            forward = (yAxisPos - originPos) / yAxisCellCount;

            // init world grid
            worldOriginPos = originAnchor.transform.position;
            xAxisAnchorPos = xAxisAnchor.transform.position;
            yAxisAnchorPos = yAxisAnchor.transform.position;

            worldRight = xAxisAnchorPos - worldOriginPos;
            worldForward = yAxisAnchorPos - worldOriginPos;
            // With right along +x and forward along +z, this cross product is +y. It is not
            // normalized.
            worldUp = Vector3.Cross(worldForward, worldRight);

            // init cell size
            cellSize = new Vector2(right.magnitude, forward.magnitude);
            cellSizeSquare = new Vector2(cellSize.x * cellSize.x, cellSize.y * cellSize.y);


            // The array is reallocated only when the dimensions change or the length does not
            // match. Otherwise the existing slots are overwritten.
            if (lastColCount != columnCount || lastRowCount != rowCount ||
                cells == null || cells.Length != columnCount * rowCount)
            {
                cells = new Cell[columnCount * rowCount];
            }
            for (int row = 0; row < rowCount; row++)
            {
                Vector2 rowOffset = forward * row;
                for (int col = 0; col < columnCount; col++)
                {
                    // Columns are centred on the origin: with 5 columns the offsets run -2..2
                    // steps, with 4 columns -1.5..1.5. Rows start at the origin and grow along
                    // forward.
                    Vector2 colOffset = right * (col - (columnCount - 1) / 2f);
                    int cellIndex = row * columnCount + col;

                    Vector2 pos = originPos + colOffset + rowOffset;
                    cells[cellIndex] = new Cell { row = row, col = col, stickPosition = pos };
                }
            }
            lastRowCount = rowCount;
            lastColCount = columnCount;
        }

        private void CheckReinit()
        {
            if (!originAnchor || !xAxisAnchor || !yAxisAnchor)
            {
                return;
            }

            // Exact Vector3 comparison against the cached positions, so any anchor movement causes
            // a full rebuild.
            if (originAnchor.transform.position != worldOriginPos ||
                xAxisAnchor.transform.position != xAxisAnchorPos ||
                yAxisAnchor.transform.position != yAxisAnchorPos ||
                lastRowCount != rowCount ||
                lastColCount != columnCount)
            {
                Init();
            }
        }

        private void OnDrawGizmos()
        {
            // The first gizmo pass builds the grid. Later passes rebuild only when something
            // changed.
            if (cells == null)
            {
                Init();
                return;
            }

            CheckReinit();
        }

        public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            return Quaternion.Euler(angles) * (point - pivot) + pivot;
        }

        public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rot)
        {
            return rot * (point - pivot) + pivot;
        }

        public Cell GetCell(int row, int column)
        {
            // Row-major index; row and column are not range-checked here.
            return cells[row * columnCount + column];
        }

        public void SetCell(int row, int column, Cell cell)
        {
            cells[row * columnCount + column] = cell;
        }

        /// <summary>
        /// Rounds to the nearest cell and builds a new Cell instead of reading the array, so it can
        /// return cells outside the grid, such as row -1. Its stickPosition uses the same formula
        /// as Init.
        /// </summary>
        public Cell GetCell(Vector3 position)
        {
            var normalizedPos = WorldPositionToNormalizedPosition(position);
            var cell = new Cell
            {
                row = Mathf.RoundToInt(normalizedPos.y),
                col = Mathf.RoundToInt(normalizedPos.x),
            };
            cell.stickPosition = originPos + right * (cell.col - (columnCount - 1) / 2f) + forward * cell.row;
            return cell;
        }

        public Vector2 WorldPositionToStickPosition(Vector3 worldPosition)
        {
            // Planet mode with no planet set falls through to the plain conversion below.
            if (stickType == StickType.Planet)
            {
                if (planet)
                {
                    return planet.CartesianToPolar(worldPosition);
                }
            }
            else if (stickType == StickType.NavMesh)
            {
                var groundPos = GroundSticker.GetStickPositionByWorldPosition(worldPosition);
                return new Vector2(groundPos.x, groundPos.z);
            }

            // The implicit Vector3-to-Vector2 conversion keeps x and y and drops z.
            return worldPosition;
        }

        public Vector2 WorldPositionToNormalizedPosition(Vector3 position)
        {
            var stickPosition = WorldPositionToStickPosition(position);
            var stickOffset = stickPosition - originPos;
            // The first value is the column coordinate (projection on right) and the second is
            // the row.
            var normCol = Vector2.Dot(stickOffset, right) / cellSizeSquare.x;
            var normRow = Vector2.Dot(stickOffset, forward) / cellSizeSquare.y;
            // Adding (columnCount-1)/2 undoes the centring from Init; with 5 columns, 2.5 becomes
            // column 4.5.
            return new Vector2(normCol + (columnCount - 1) / 2f, normRow);
        }

        /// <summary>
        /// Inverse of WorldPositionToNormalizedPosition; x is a fractional column and y a
        /// fractional row.
        /// </summary>
        public Vector2 NormalizedPositionToStickPosition(Vector2 position)
        {
            var rowOffset = forward * position.y;
            var colOffset = right * (position.x - (columnCount - 1) / 2f);
            return originPos + colOffset + rowOffset;
        }

        /// <summary>
        /// Only a nav-mesh grid returns a real point: the nav mesh nearest the origin anchor,
        /// searched at any distance over all areas. Other modes, and a failed sample, return
        /// Vector3.zero.
        /// </summary>
        public Vector3 GetBornPosition()
        {
            if (stickType == StickType.NavMesh)
            {
                if (NavMesh.SamplePosition(worldOriginPos, out var navHit, float.MaxValue, ~0))
                {
                    return navHit.position;
                }
                Debug.LogError("GetBornPosition NavMesh.SamplePosition failed!");
            }

            return Vector3.zero;
        }
    }
}
