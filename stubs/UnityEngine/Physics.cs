// Stand-in for UnityEngine (Unity engine): colliders, LayerMask and Physics.Raycast against collider shapes of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The project's layers (Unity's built-in ones plus the game's named layers).
        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water"; s_Names[5] = "UI";
            s_Names[8] = "Click"; s_Names[9] = "Drag"; s_Names[10] = "Planet"; s_Names[11] = "Chest";
        }

        int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l != -1) mask |= 1 << l; }
            return mask;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return m_Collider; } }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // The shape in the collider's local space: a box, unless a subclass says otherwise.
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }

        // World-space axis-aligned bounds of the shape.
        public Bounds bounds
        {
            get
            {
                var lb = LocalBox; var t = transform;
                Vector3 lo = lb.min, hi = lb.max;
                var b = new Bounds(t.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }

        // Distance along the ray to the shape, or false.
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            // Box in local space: slab test on the ray carried into local space.
            var t = transform;
            var lo = t.InverseTransformPoint(ray.origin);
            var ld = t.InverseTransformPoint(ray.origin + ray.direction) - lo;
            var box = LocalBox;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = lo[i], d = ld[i], mn = box.min[i], mx = box.max[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < mn || o > mx) { distance = 0f; normal = Vector3.zero; return false; }
                    continue;
                }
                float t1 = (mn - o) / d, t2 = (mx - o) / d;
                float s = -1f;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) { distance = 0f; normal = Vector3.zero; return false; }
            }
            if (tmax < 0f) { distance = 0f; normal = Vector3.zero; return false; }
            // A ray that starts inside the box hits it at distance 0 here, but Unity's
            // Physics.Raycast does not report colliders that contain the ray's origin.
            float tl = tmin >= 0f ? tmin : 0f;
            var localHit = lo + ld * tl;
            var worldHit = t.TransformPoint(localHit);
            distance = (worldHit - ray.origin).magnitude;
            var n = Vector3.zero;
            if (axis >= 0) n[axis] = sign;
            normal = axis >= 0 ? t.TransformDirection(n).normalized : -ray.direction;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// The world bounds built from this box enclose the rotated cube around the sphere, so they
        /// can be larger than Unity's bounds for a sphere collider.
        /// </summary>
        internal override Bounds LocalBox { get { return new Bounds(center, Vector3.one * (radius * 2f)); } }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            var t = transform;
            var s = t.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            var c = t.TransformPoint(center);
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - q;
            distance = 0f; normal = Vector3.zero;
            if (disc < 0f) return false;
            float sq = (float)Math.Sqrt(disc);
            float d = -b - sq;
            if (d < 0f) d = -b + sq;
            if (d < 0f) return false;
            // An origin inside the sphere likewise gives a hit at distance 0, where Unity reports
            // no hit on this collider.
            if (q <= 0f) d = 0f;
            distance = d;
            normal = (ray.GetPoint(d) - c).normalized;
            return true;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal virtual Vector2 LocalSize { get { return Vector2.one; } }
        public Bounds bounds
        {
            get
            {
                var t = transform; var sz = LocalSize;
                var b = new Bounds(t.TransformPoint(new Vector3(offset.x - sz.x / 2f, offset.y - sz.y / 2f, 0f)), Vector3.zero);
                b.Encapsulate(t.TransformPoint(new Vector3(offset.x + sz.x / 2f, offset.y - sz.y / 2f, 0f)));
                b.Encapsulate(t.TransformPoint(new Vector3(offset.x - sz.x / 2f, offset.y + sz.y / 2f, 0f)));
                b.Encapsulate(t.TransformPoint(new Vector3(offset.x + sz.x / 2f, offset.y + sz.y / 2f, 0f)));
                return b;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize { get { return size; } }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            foreach (var h in Cast(ray, maxDistance, layerMask))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var go in StandIn.Engine.AllGameObjects())
            {
                if (((1 << go.layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                {
                    if (!(c is Collider col) || c.m_Destroyed || !col.enabled) continue;
                    if (col.Intersect(ray, out float d, out Vector3 n) && d <= maxDistance)
                        hits.Add(new RaycastHit { m_Collider = col, point = ray.GetPoint(d), normal = n, distance = d });
                }
            }
            return hits;
        }
    }
}
