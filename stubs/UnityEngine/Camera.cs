// Stand-in for UnityEngine (Unity engine): Camera with one plain projection (perspective or orthographic) onto the 1080x1920 screen.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        // Normalized viewport rectangle on the screen.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect { get { var r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }

        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; var p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
            set { m_Aspect = value; }
        }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var go in StandIn.Engine.AllGameObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (var c in go.m_Components) if (c is Camera cam && !cam.m_Destroyed && cam.enabled) return cam;
                }
                return null;
            }
        }

        // Half extents of the view at distance 1 (perspective) or in world units (orthographic).
        Vector2 HalfExtents(float z)
        {
            float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            var he = HalfExtents(orthographic ? 1f : local.z);
            if (he.x == 0f || he.y == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + 0.5f * local.x / he.x, 0.5f + 0.5f * local.y / he.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var t = transform;
            var he = HalfExtents(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * he.x, (position.y - 0.5f) * 2f * he.y, position.z);
            return t.position + t.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            var near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.forward);
            var far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 pos) { return ViewportPointToRay(ScreenToViewportPoint(pos)); }
    }
}
