// Stand-in for Pathfinding (A* Pathfinding Project): AstarPath with its graphs, grid graph, AI movers and Util.Guid.
using System;
using UnityEngine;

namespace Pathfinding
{
    public enum PathLog { None = 0, Normal = 1, OnlyErrors = 4 }

    /// <summary>A navigation graph. The stand-in keeps no nodes: agents walk straight, so scanning has nothing to build.</summary>
    [Serializable]
    public abstract class NavGraph
    {
        public void Scan() { }
    }

    [Serializable]
    public class GridGraph : NavGraph
    {
        public Vector3 center;
        public int width;
        public int depth;
        public float nodeSize = 1f;

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
        }
    }

    /// <summary>The graphs of a scene's AstarPath. The stand-in project holds one grid graph.</summary>
    [Serializable]
    public class AstarData
    {
        public NavGraph[] graphs = { new GridGraph() };
    }

    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;

        public AstarData data = new AstarData();
        public PathLog logPathResults = PathLog.Normal;
        public bool batchGraphUpdates;

        public NavGraph[] graphs { get { return data.graphs; } }

        void Awake() { active = this; }

        void OnDestroy() { if (active == this) active = null; }

        /// <summary>Nothing to update: the stand-in keeps no graph nodes.</summary>
        public void UpdateGraphs(Bounds bounds) { }
    }

    public class VersionedMonoBehaviour : MonoBehaviour { }

    /// <summary>
    /// Base of the movers. The stand-in moves straight to the destination at maxSpeed every Update (no
    /// obstacles) and reports arrival within endReachedDistance. The destination starts at infinity: no move.
    /// </summary>
    public abstract class AIBase : VersionedMonoBehaviour
    {
        public float maxSpeed = 1f;
        public float radius = 0.5f;
        public float endReachedDistance = 0.2f;
        public bool canMove = true;

        public Vector3 destination { get; set; } = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        bool HasDestination { get { var d = destination; return !float.IsInfinity(d.x) && !float.IsInfinity(d.y) && !float.IsInfinity(d.z); } }

        public bool reachedDestination
        {
            get { return HasDestination && Vector3.Distance(transform.position, destination) <= endReachedDistance; }
        }

        public void Teleport(Vector3 newPosition, bool clearPath = true)
        {
            transform.position = newPosition;
        }

        protected virtual void Update()
        {
            if (!canMove || !HasDestination) return;
            transform.position = Vector3.MoveTowards(transform.position, destination, maxSpeed * Time.deltaTime);
        }
    }

    public class AIPath : AIBase { }

    /// <summary>Keeps the mover on the same object heading for the target's current position.</summary>
    public class AIDestinationSetter : VersionedMonoBehaviour
    {
        public Transform target;
        AIBase ai;

        void Update()
        {
            if (ai == null) ai = GetComponent<AIBase>();
            if (target != null && ai != null) ai.destination = target.position;
        }
    }
}

namespace Pathfinding.RVO
{
    /// <summary>Local avoidance; the stand-in movers do not avoid each other, so it only holds its enabled state.</summary>
    public class RVOController : Pathfinding.VersionedMonoBehaviour { }
}

namespace Pathfinding.Util
{
    /// <summary>A random 128-bit id.</summary>
    public struct Guid
    {
        readonly System.Guid m_Value;

        Guid(System.Guid value) { m_Value = value; }

        public static Guid NewGuid() { return new Guid(System.Guid.NewGuid()); }

        public override string ToString() { return m_Value.ToString("N"); }
    }
}
