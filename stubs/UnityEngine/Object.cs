// Stand-in for UnityEngine (Unity engine): Object base class (names, null semantics, Instantiate, Destroy).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID = NewId();
        internal static int NewId() { return ++s_NextId; }
        internal bool m_Destroyed;
        string m_Name;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString()
        {
            return m_Destroyed ? "null" : (name ?? "") + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            var o = other as Object;
            if (o == null) return false;
            return CompareBaseObjects(this, o);
        }

        internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

        // List search by reference (Equals treats every destroyed object as equal).
        internal static int IndexOfRef<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }
        internal static void RemoveRef<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i >= 0) list.RemoveAt(i);
        }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an && bn) return true;
            if (an || bn) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return StandIn.Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return StandIn.Cloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            StandIn.Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        // Marks this object destroyed; GameObject and Component override to run the lifecycle.
        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in FindAll(type, includeInactive)) return o;
            return null;
        }

        static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in StandIn.Engine.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; continue; }
                foreach (var c in go.m_Components)
                {
                    if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                    yield return c;
                }
            }
        }
    }

    /// <summary>
    /// Only None and the combined HideAndDontSave value are defined here, unlike Unity's HideFlags,
    /// which also names each single flag.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
}
