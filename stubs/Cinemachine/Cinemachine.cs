// Stand-in for Cinemachine (Unity Cinemachine): virtual cameras, the brain that drives the Camera, smooth paths and the dolly cart.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera { }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;

        public static LensSettings Default { get { return new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f }; } }
    }

    /// <summary>Enabled virtual cameras compete by priority; the last enabled wins a tie.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        internal static readonly List<CinemachineVirtualCameraBase> s_Active = new List<CinemachineVirtualCameraBase>();

        public int m_Priority = 10;

        protected virtual void OnEnable() { s_Active.Remove(this); s_Active.Add(this); }
        protected virtual void OnDisable() { s_Active.Remove(this); }
    }

    /// <summary>A camera pose: its own transform, and its lens.</summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
    }

    /// <summary>Each LateUpdate puts its Camera at the active virtual camera's pose and field of view.</summary>
    [RequireComponent(typeof(Camera))]
    public class CinemachineBrain : MonoBehaviour
    {
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                CinemachineVirtualCameraBase.s_Active.RemoveAll(v => v == null);
                foreach (var v in CinemachineVirtualCameraBase.s_Active)
                    if (v.isActiveAndEnabled && (best == null || v.m_Priority >= best.m_Priority)) best = v;
                return best;
            }
        }

        void LateUpdate()
        {
            var vcam = ActiveVirtualCamera as CinemachineVirtualCamera;
            if (vcam == null) return;
            // Switches to the new pose at once, while Cinemachine's brain blends between cameras
            // by default.
            transform.SetPositionAndRotation(vcam.transform.position, vcam.transform.rotation);
            var cam = GetComponent<Camera>();
            // Only the field of view is applied here; Cinemachine also sets the Camera's clip
            // planes from the lens.
            if (cam != null) cam.fieldOfView = vcam.m_Lens.FieldOfView;
        }
    }

    /// <summary>A path through waypoints. Positions are in path units: waypoint i is at i.</summary>
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits = 0, Distance = 1, Normalized = 2 }

        public abstract float MinPos { get; }
        public abstract float MaxPos { get; }
        public abstract bool Looped { get; }

        /// <summary>Point at a path position, in the path's local space.</summary>
        public abstract Vector3 EvaluateLocalPosition(float pos);

        public virtual float StandardizePos(float pos)
        {
            if (Looped && MaxPos > 0f)
            {
                pos %= MaxPos;
                return pos < 0f ? pos + MaxPos : pos;
            }
            return Mathf.Clamp(pos, MinPos, MaxPos);
        }

        public Vector3 EvaluatePosition(float pos) { return transform.TransformPoint(EvaluateLocalPosition(StandardizePos(pos))); }

        public Vector3 EvaluateTangent(float pos)
        {
            pos = StandardizePos(pos);
            const float h = 0.01f;
            float a = Looped ? pos - h : Mathf.Max(MinPos, pos - h), b = Looped ? pos + h : Mathf.Min(MaxPos, pos + h);
            return EvaluatePosition(b) - EvaluatePosition(a);
        }

        /// <summary>Path position of the point nearest p, sampled stepsPerSegment times per segment (all segments when searchRadius &lt; 0).</summary>
        public float FindClosestPoint(Vector3 p, int startSegment, int searchRadius, int stepsPerSegment)
        {
            float start = MinPos, end = MaxPos;
            if (searchRadius >= 0)
            {
                start = Looped ? startSegment - searchRadius : Mathf.Max(MinPos, startSegment - searchRadius);
                end = Looped ? startSegment + searchRadius + 1 : Mathf.Min(MaxPos, startSegment + searchRadius + 1);
            }
            int steps = Mathf.Max(1, stepsPerSegment);
            float best = start, bestDist = float.MaxValue;
            int n = Mathf.Max(1, Mathf.RoundToInt((end - start) * steps));
            for (int i = 0; i <= n; i++)
            {
                float pos = start + (end - start) * i / n;
                float d = (EvaluatePosition(pos) - p).sqrMagnitude;
                // Only the best sample is kept, so with stepsPerSegment 4 the result is a multiple
                // of 0.25; Cinemachine also searches between neighbouring samples.
                if (d < bestDist) { bestDist = d; best = pos; }
            }
            return StandardizePos(best);
        }

        public float PathLength { get { return DistanceAt(MaxPos); } }

        /// <summary>Path length from MinPos up to pos, by sampling.</summary>
        public float DistanceAt(float pos)
        {
            const int steps = 20;
            float len = 0f, from = MinPos;
            int n = Mathf.Max(1, Mathf.CeilToInt((pos - from) * steps));
            Vector3 prev = EvaluatePosition(from);
            for (int i = 1; i <= n; i++)
            {
                var cur = EvaluatePosition(from + (pos - from) * i / n);
                len += Vector3.Distance(prev, cur);
                prev = cur;
            }
            return len;
        }

        public float ToPathUnits(float pos, PositionUnits units)
        {
            switch (units)
            {
                case PositionUnits.Normalized: return MinPos + pos * (MaxPos - MinPos);
                case PositionUnits.Distance:
                {
                    float total = PathLength;
                    if (total <= 0f) return MinPos;
                    if (Looped) { pos %= total; if (pos < 0f) pos += total; }
                    pos = Mathf.Clamp(pos, 0f, total);
                    float lo = MinPos, hi = MaxPos;
                    for (int i = 0; i < 30; i++)
                    {
                        float mid = (lo + hi) / 2f;
                        if (DistanceAt(mid) < pos) lo = mid; else hi = mid;
                    }
                    return (lo + hi) / 2f;
                }
                default: return pos;
            }
        }
    }

    /// <summary>A smooth curve (Catmull-Rom) through its waypoints.</summary>
    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        public override float MinPos { get { return 0f; } }
        public override float MaxPos
        {
            get
            {
                int count = m_Waypoints.Length - 1;
                if (count < 1) return 0f;
                return m_Looped ? count + 1 : count;
            }
        }
        public override bool Looped { get { return m_Looped; } }

        Vector3 Point(int i)
        {
            int n = m_Waypoints.Length;
            if (m_Looped) i = ((i % n) + n) % n;
            else i = Mathf.Clamp(i, 0, n - 1);
            return m_Waypoints[i].position;
        }

        /// <summary>
        /// Cinemachine's smooth path fits Bezier control points through the waypoints instead, so
        /// positions between waypoints can differ from the real curve.
        /// </summary>
        public override Vector3 EvaluateLocalPosition(float pos)
        {
            if (m_Waypoints.Length == 0) return Vector3.zero;
            if (m_Waypoints.Length == 1) return m_Waypoints[0].position;
            int i = Mathf.FloorToInt(pos);
            if (!m_Looped && i >= m_Waypoints.Length - 1) i = m_Waypoints.Length - 2;
            float t = pos - i;
            Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
            if (!m_Looped)
            {
                if (i == 0) p0 = p1 + (p1 - p2);
                if (i + 2 >= m_Waypoints.Length) p3 = p2 + (p2 - p1);
            }
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }

    /// <summary>Moves along its path by m_Speed each Update and sits at m_Position, facing along the path.</summary>
    public class CinemachineDollyCart : MonoBehaviour
    {
        public CinemachinePathBase m_Path;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.Distance;
        public float m_Speed;
        public float m_Position;

        void Update()
        {
            if (m_Path == null) return;
            m_Position += m_Speed * Time.deltaTime;
            float pos = m_Path.ToPathUnits(m_Position, m_PositionUnits);
            // Only path units are wrapped or clamped here. In Distance or Normalized units,
            // m_Position keeps growing and only the converted copy is wrapped or clamped, whereas
            // Cinemachine's cart standardizes m_Position in every unit.
            if (m_PositionUnits == CinemachinePathBase.PositionUnits.PathUnits) m_Position = m_Path.StandardizePos(m_Position);
            transform.position = m_Path.EvaluatePosition(pos);
            var tangent = m_Path.EvaluateTangent(pos);
            // The cart is oriented by the path's up, so there is no waypoint roll here, unlike
            // Cinemachine, which uses the path's orientation including roll.
            if (tangent.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(tangent, m_Path.transform.up);
        }
    }
}
