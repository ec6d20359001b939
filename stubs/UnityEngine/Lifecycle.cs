// Stand-in for UnityEngine (Unity engine): MonoBehaviour messages (Awake/OnEnable/Start/.../OnDestroy), SendMessage, Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    // Finds message methods by name on a script type (private ones too), as Unity does.
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // argCount 0: a method with no parameters; 1: one parameter; -1: either (0 preferred).
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_Cache.TryGetValue(key, out var m)) return m;
            m = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(Flags))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    int n = mi.GetParameters().Length;
                    if (argCount == -1 ? n <= 1 : n == argCount) { if (m == null || n == 0) m = mi; }
                }
                if (m != null) break;
            }
            s_Cache[key] = m;
            return m;
        }

        internal static object Call(Object target, MethodInfo m, params object[] args)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); return null; }
            catch (ArgumentException e) { Debug.LogException(e, target); return null; }
        }

        // SendMessage to every script on the GameObject (disabled ones too; none on an inactive object); true if one had the method.
        internal static bool Send(GameObject go, string name, object value)
        {
            bool any = false;
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                var m = value != null ? (Find(c.GetType(), name, 1) ?? Find(c.GetType(), name, 0)) : Find(c.GetType(), name, -1);
                if (m == null) continue;
                any = true;
                object arg = value;
                if (m.GetParameters().Length == 1 && arg == null && m.GetParameters()[0].ParameterType.IsValueType)
                    arg = Activator.CreateInstance(m.GetParameters()[0].ParameterType);
                Call(c, m, arg);
            }
            return any;
        }
    }

    internal static class Lifecycle
    {
        internal static Component Create(Type type)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent asking for invalid type " + type);
            try { return (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        static void Message(Behaviour b, string name)
        {
            var m = Messages.Find(b.GetType(), name, 0);
            if (m != null) Messages.Call(b, m);
        }

        // A component was just added to a GameObject (AddComponent).
        internal static void Added(Component c)
        {
            if (c is Behaviour b)
            {
                Engine.Register(b);
                if (c.m_GameObject.activeInHierarchy) AwakeAndEnable(b);
            }
        }

        static void AwakeAndEnable(Behaviour b)
        {
            if (b.m_Destroyed) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Message(b, "Awake");
            }
            if (b.m_Enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.m_EnabledCalled || !b.m_Awoken) return;
            b.m_EnabledCalled = true;
            Message(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_EnabledCalled) return;
            b.m_EnabledCalled = false;
            Message(b, "OnDisable");
        }

        // The GameObject just became active in the hierarchy: wake and enable its subtree.
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return; // an Awake/OnEnable turned it off again
                if (c is Behaviour b && !b.m_Destroyed && ReferenceEquals(b.m_GameObject, go)) AwakeAndEnable(b);
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray())
                if (ch.m_GameObject.m_ActiveSelf && go.activeInHierarchy) Activate(ch.m_GameObject);
        }

        // The GameObject just became inactive in the hierarchy: disable its subtree, stop its coroutines.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && !b.m_Destroyed)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                }
            foreach (var ch in go.m_Transform.m_Children.ToArray())
                if (ch.m_GameObject.m_ActiveSelf) Deactivate(ch.m_GameObject);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (go.activeInHierarchy) Deactivate(go);
            DestroyTree(go);
            var p = go.m_Transform.m_Parent;
            if (p != null) { Object.RemoveRef(p.m_Children, go.m_Transform); go.m_Transform.m_Parent = null; }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            go.m_Destroyed = true;
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Message(b, "OnDestroy");
            foreach (var ch in go.m_Transform.m_Children.ToArray()) DestroyTree(ch.m_GameObject);
            foreach (var c in go.m_Components)
            {
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
                c.m_Destroyed = true;
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Behaviour b)
            {
                Disable(b);
                if (b.m_Awoken) Message(b, "OnDestroy");
                if (b is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
            }
            c.m_Destroyed = true;
            if (c.m_GameObject != null) Object.RemoveRef(c.m_GameObject.m_Components, c);
        }

        internal static void Start(Behaviour b)
        {
            b.m_Started = true;
            var m = Messages.Find(b.GetType(), "Start", 0);
            if (m == null) return;
            var r = Messages.Call(b, m);
            if (r is System.Collections.IEnumerator e && b is MonoBehaviour mb && !mb.m_Destroyed) mb.StartCoroutine(e);
        }

        internal static void Call(Behaviour b, string name) { Message(b, name); }
    }

    // Invoke timers (scaled time).
    internal static class Invoker
    {
        class Entry { public MonoBehaviour owner; public string name; public float at; public bool dead; }
        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Reset() { s_Entries.Clear(); }

        internal static void Add(MonoBehaviour owner, string name, float delay)
        {
            if (Messages.Find(owner.GetType(), name, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Entries.Add(new Entry { owner = owner, name = name, at = Time.time + Math.Max(0f, delay) });
        }

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (var e in s_Entries) if (e.owner == (object)owner && (name == null || e.name == name)) e.dead = true;
        }

        internal static void Tick()
        {
            foreach (var e in s_Entries.ToArray())
            {
                if (e.dead || e.at > Time.time) continue;
                if (Object.IsNull(e.owner)) { e.dead = true; continue; }
                e.dead = true;
                var m = Messages.Find(e.owner.GetType(), e.name, 0);
                if (m != null) Messages.Call(e.owner, m);
            }
            s_Entries.RemoveAll(x => x.dead);
        }
    }
}
