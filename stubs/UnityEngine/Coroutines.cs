// Stand-in for UnityEngine (Unity engine): coroutines, yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;          // what the routine yielded last
        internal int m_WaitFrame;        // frame in which it yielded
        internal float m_WaitUntil;      // WaitForSeconds: scaled time to resume at
        internal Coroutine m_Waiter;     // a coroutine that waits for this one
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // Base of every asynchronous engine operation. Subclasses call Complete() when their work is done.
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        /// <summary>
        /// Only stored; nothing here reads it. In Unity, false holds a scene load at progress 0.9
        /// with isDone false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        // Fires at once when added to an operation that is already done, as Unity's does.
        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        protected internal void SetProgress(float value) { m_Progress = value; }

        protected internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            var c = m_Completed; m_Completed = null;
            if (c != null)
            {
                try { c(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace StandIn
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    // Runs coroutines the way Unity's player loop does (see Engine.Frame for where each pass runs).
    internal static class Coroutines
    {
        static List<Coroutine> s_Running = new List<Coroutine>();
        static List<Coroutine> s_EndOfFrame = new List<Coroutine>();

        internal static void Reset() { s_Running.Clear(); s_EndOfFrame.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        static bool OwnerAlive(Coroutine c)
        {
            var o = c.m_Owner;
            return !Object.IsNull(o) && o.m_GameObject != null && o.m_GameObject.activeInHierarchy;
        }

        // Runs the routine until it yields something that makes it wait, or ends.
        static void Step(Coroutine c)
        {
            c.m_Wait = null;
            while (!c.m_Done)
            {
                if (!OwnerAlive(c)) { Finish(c); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.m_Done) return; // stopped by itself (StopCoroutine/StopAllCoroutines)
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object cur = top.Current;
                c.m_WaitFrame = Time.frameCount;
                if (cur is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting) { c.m_Wait = null; return; }
                    c.m_Wait = cy; return;
                }
                if (cur is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                if (cur is WaitForSeconds ws) { c.m_Wait = ws; c.m_WaitUntil = Time.time + ws.m_Seconds; return; }
                if (cur is WaitForEndOfFrame) { c.m_Wait = cur; s_EndOfFrame.Add(c); return; }
                if (cur is Coroutine other)
                {
                    if (other.m_Done) continue;
                    other.m_Waiter = c; c.m_Wait = other; return;
                }
                c.m_Wait = cur; // null, AsyncOperation, anything else: checked in the frame pass
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Stack.Clear();
            var w = c.m_Waiter; c.m_Waiter = null;
            if (w != null && !w.m_Done && w.m_Wait == c) Step(w);
        }

        static bool Ready(Coroutine c)
        {
            var w = c.m_Wait;
            if (w is Coroutine || w is WaitForEndOfFrame) return false;
            if (c.m_WaitFrame >= Time.frameCount) return false;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= c.m_WaitUntil;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return true;
        }

        // Pass after Update: resumes every coroutine whose wait is over.
        internal static void Tick()
        {
            var snapshot = s_Running.ToArray();
            foreach (var c in snapshot)
            {
                if (c.m_Done) continue;
                if (!OwnerAlive(c)) { Finish(c); continue; }
                if (Ready(c)) Step(c);
            }
            s_Running.RemoveAll(x => x.m_Done);
        }

        internal static void EndOfFrame()
        {
            var list = s_EndOfFrame; s_EndOfFrame = new List<Coroutine>();
            foreach (var c in list) if (!c.m_Done && c.m_Wait is WaitForEndOfFrame) Step(c);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (ReferenceEquals(routine.m_Owner, owner)) Finish(routine);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_Running.ToArray()) if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
        }
    }
}
