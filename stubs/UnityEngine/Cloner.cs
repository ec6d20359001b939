// Stand-in for UnityEngine (Unity engine): Object.Instantiate (deep copy of a hierarchy with references inside it remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    // Copies what Unity's serializer copies: for the game's scripts, public and [SerializeField] fields of
    // serializable types; for the engine stand-in's own components, all their state. Fields that are not
    // copied keep the value the clone's constructor gave them. References to objects inside the copied
    // hierarchy point at the copies; other references stay.
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_StandIn = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo == null)
            {
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                var map0 = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map0);
                copy.m_Destroyed = false;
                copy.m_InstanceID = Object.NewId();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component c && (!(c is Transform) || c is RectTransform)) CopyFields(c, pair.Value, map);

            var t = root.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent; parent.m_Children.Add(t);
                if (worldSpace && !position.HasValue)
                {
                    t.position = srcGo.m_Transform.position; t.rotation = srcGo.m_Transform.rotation;
                }
            }
            else if (srcGo.m_Transform.m_Parent != null)
            {
                // A copy of a child object goes to the root where the original is in the world.
                var st = srcGo.m_Transform;
                t.m_LocalPosition = st.position; t.m_LocalRotation = st.rotation; t.m_LocalScale = st.lossyScale;
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;

            // Awake/OnEnable now, if the copy is active.
            if (root.activeInHierarchy) Lifecycle.Activate(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true);
            go.name = src.name;
            go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component copy;
                if (c is Transform st)
                {
                    var tt = st is RectTransform ? new RectTransform() : new Transform();
                    tt.m_LocalPosition = st.m_LocalPosition; tt.m_LocalRotation = st.m_LocalRotation; tt.m_LocalScale = st.m_LocalScale;
                    go.m_Transform = tt;
                    copy = tt;
                }
                else copy = Lifecycle.Create(c.GetType());
                copy.AttachTo(go);
                if (copy is Behaviour b) b.m_Enabled = ((Behaviour)c).m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            Engine.Register(go);
            foreach (var c in go.m_Components) if (c is Behaviour b) Engine.Register(b);
            foreach (var ch in src.m_Transform.m_Children)
            {
                var cgo = CopyTree(ch.m_GameObject, map);
                cgo.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cgo.m_Transform);
            }
            return go;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(GameObject);
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            if (s_Fields.TryGetValue(type, out var fs)) return fs;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsEngineBase(t)) continue;
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) continue;
                    if (f.FieldType.IsPointer || HoldsDelegates(f.FieldType)) continue;
                    bool engine = t.Assembly == s_StandIn;
                    if (!engine)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!Serializable(f.FieldType)) continue;
                    }
                    l.Add(f);
                }
            }
            fs = l.ToArray();
            s_Fields[type] = fs;
            return fs;
        }

        // Runtime callbacks (delegates, lists of them) are never copied, as in Unity.
        static bool HoldsDelegates(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return true;
            if (t.IsArray) return HoldsDelegates(t.GetElementType());
            if (t.IsGenericType) foreach (var a in t.GetGenericArguments()) if (HoldsDelegates(a)) return true;
            return false;
        }

        static bool Serializable(Type t)
        {
            if (HoldsDelegates(t)) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || (t.Namespace ?? "").StartsWith("System")) return false;
            if (t.IsValueType && t.Assembly == s_StandIn && !HasReferences(t)) return true;
            return t.IsSerializable;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in FieldsOf(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field whose type is a [Serializable] class stays null in the copy here,
            // whereas Unity's serializer has no null for such classes, so Unity's clone gets a new
            // default instance in that field.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type) return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in src) nl.Add(CopyValue(x, map, depth + 1));
                return nl;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)))
                return Activator.CreateInstance(t, v); // engine state only: a copy of the same entries
            if (t.IsValueType && t.Assembly == s_StandIn && !HasReferences(t)) return v;
            if (!Serializable(t)) return v;
            object copy = t.IsValueType ? Activator.CreateInstance(t) : New(t);
            foreach (var f in FieldsOf(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }

        static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static bool HasReferences(Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) return true;
            return false;
        }
    }
}
