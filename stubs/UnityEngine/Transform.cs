// Stand-in for UnityEngine (Unity engine): Transform and RectTransform (hierarchy, local/world placement).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        // Puts this transform in place of the GameObject's current one (AddComponent<RectTransform>).
        internal void ReplaceWith(Transform t)
        {
            var go = m_GameObject;
            t.m_GameObject = go;
            t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
            t.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[IndexOfRef(m_Parent.m_Children, this)] = t;
            foreach (var c in m_Children) { c.m_Parent = t; t.m_Children.Add(c); }
            m_Children.Clear();
            go.m_Components[IndexOfRef(go.m_Components, (Component)this)] = t;
            go.m_Transform = t;
            m_Destroyed = true;
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (var t = parent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Cannot make a transform its own ancestor."); return; }
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = m_GameObject.activeInHierarchy;
            if (m_Parent != null) RemoveRef(m_Parent.m_Children, this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = parent != null ? parent.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool now = m_GameObject.activeInHierarchy;
            if (!was && now) StandIn.Lifecycle.Activate(m_GameObject);
            else if (was && !now) StandIn.Lifecycle.Deactivate(m_GameObject);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.m_Parent; if (t == null) return null; continue; }
                Transform hit = null;
                foreach (var c in t.m_Children) if (c.m_GameObject.name == part) { hit = c; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }

        public void SetAsLastSibling()
        {
            if (m_Parent == null) return;
            RemoveRef(m_Parent.m_Children, this);
            m_Parent.m_Children.Add(this);
        }

        // ---- local placement ----
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        /// <summary>
        /// Unlike Unity, which throws MissingReferenceException on any access to a destroyed
        /// transform, this stub checks only when localScale is written; localPosition and
        /// localRotation are not checked.
        /// </summary>
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        // Writing the scale of a destroyed transform throws, as Unity's does.
        public Vector3 localScale { get { return m_LocalScale; } set { if (m_Destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it."); m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        // ---- world placement ----
        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            // Multiplies the ancestor scales component by component and ignores rotation, whereas
            // Unity derives lossyScale from the world matrix, so a rotated, non-uniformly scaled
            // parent gives a different result in Unity.
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + m_LocalPosition;
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
        }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public void Rotate(Vector3 eulers, Space relativeTo) { Rotate(Quaternion.Euler(eulers), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(Quaternion.AngleAxis(angle, axis), Space.Self); }
        void Rotate(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        internal override void DestroyNow()
        {
            Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
        }
    }

    public enum Space { World = 0, Self = 1 }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // In this stub the anchored position is simply the local x and y; in Unity it is
            // measured from the anchor reference point, so the two agree only when that point sits
            // at the parent's pivot.
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        // Size of the rect: sizeDelta plus the stretch between the anchors in the parent rect.
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (m_Parent is RectTransform p)
                {
                    var ps = p.rect.size;
                    size = new Vector2(size.x + (anchorMax.x - anchorMin.x) * ps.x, size.y + (anchorMax.y - anchorMin.y) * ps.y);
                }
                else if (anchorMax != anchorMin)
                    size = new Vector2(size.x + (anchorMax.x - anchorMin.x) * Screen.width, size.y + (anchorMax.y - anchorMin.y) * Screen.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
