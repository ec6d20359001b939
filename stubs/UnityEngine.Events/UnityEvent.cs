// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Holds listeners and invokes them in order: persistent calls (wired in a view: target object +
    /// method name [+ a fixed argument]) first, then runtime listeners added with AddListener.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool hasArgument;
            public object argument;
        }

        readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> m_Calls = new List<Delegate>();

        /// <summary>
        /// Wires a persistent call as a view does: <paramref name="methodName"/> on <paramref name="target"/>
        /// gets the event's own arguments when its parameters match them, or no argument when it has none.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        /// <summary>Wires a persistent call with one fixed argument (int, float, string, bool or Object).</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = true, argument = argument });
        }

        public void RemoveAllListeners() { m_Calls.Clear(); }

        protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }

        protected void InvokeAll(object[] args)
        {
            foreach (var pc in m_PersistentCalls.ToArray())
            {
                // A destroyed (or missing) target is skipped, as Unity does.
                if (pc.target == null || string.IsNullOrEmpty(pc.methodName)) continue;
                var method = FindMethod(pc.target.GetType(), pc.methodName, pc.hasArgument ? pc.argument : null, pc.hasArgument, args);
                if (method == null)
                {
                    Debug.LogError("UnityEvent: no method " + pc.methodName + " on " + pc.target.GetType().Name);
                    continue;
                }
                var ps = method.GetParameters();
                object[] callArgs = ps.Length == 0 ? null : pc.hasArgument ? new[] { pc.argument } : args;
                try { method.Invoke(pc.target, callArgs); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            }
            foreach (var d in m_Calls.ToArray()) InvokeDelegate(d, args);
        }

        protected abstract void InvokeDelegate(Delegate d, object[] args);

        static MethodInfo FindMethod(Type type, string name, object argument, bool hasArgument, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo noArg = null;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) { if (noArg == null) noArg = m; continue; }
                    if (hasArgument)
                    {
                        if (ps.Length == 1 && (argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(argument))) return m;
                        continue;
                    }
                    if (ps.Length != args.Length) continue;
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                        ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                    if (ok) return m;
                }
            }
            return noArg;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void Invoke() { InvokeAll(new object[0]); }
        protected override void InvokeDelegate(Delegate d, object[] args) { ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
        protected override void InvokeDelegate(Delegate d, object[] args) { ((UnityAction<T0>)d)((T0)args[0]); }
    }
}
