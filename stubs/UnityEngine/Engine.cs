// Stand-in for UnityEngine (Unity engine): the player loop that Unity runs (StandIn.Engine), object registry, main-thread SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        static MainThreadContext s_Context;

        // The first use of the engine happens on the main thread: await continuations come back to it from then on.
        static Engine() { InstallContext(); }

        // The scene that new GameObjects belong to (D's SceneManager sets it while building a scene).
        internal static int ActiveSceneHandle = 1;

        // Set by Application.Quit(); the host stops running frames when it sees it.
        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go) { s_Objects.Add(go); }
        internal static void Register(Behaviour b) { s_Behaviours.Add(b); }

        // Every live GameObject, in creation order (safe while objects are added).
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            for (int i = 0; i < s_Objects.Count; i++)
                if (!s_Objects[i].m_Destroyed) yield return s_Objects[i];
        }

        // Root GameObjects of a scene handle (0 = every scene), for the scene loader.
        internal static List<GameObject> RootObjects(int sceneHandle)
        {
            var l = new List<GameObject>();
            foreach (var go in AllGameObjects())
                if (go.m_Transform.m_Parent == null && (sceneHandle == 0 || go.m_Scene == sceneHandle)) l.Add(go);
            return l;
        }

        // Objects destroyed this frame get no further Update or LateUpdate before they go.
        static readonly HashSet<Object> s_DestroyedThisFrame = new HashSet<Object>();
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add((obj, Time.time + Math.Max(0f, delay)));
            if (delay <= 0f) s_DestroyedThisFrame.Add(obj);
        }

        // Runs pending await continuations (the main thread's SynchronizationContext).
        internal static void InstallContext()
        {
            if (s_Context == null || s_Context.m_Thread != Thread.CurrentThread) s_Context = new MainThreadContext();
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // One frame of Unity's player loop.
        public static void Frame()
        {
            InstallContext();
            Time.Advance(Settings.FrameStep);
            Input.BeginFrame();

            // Start before the first Update of each script enabled so far.
            for (int i = 0; i < s_Behaviours.Count; i++)
            {
                var b = s_Behaviours[i];
                if (!b.m_Started && b.m_EnabledCalled && !b.m_Destroyed) Lifecycle.Start(b);
            }
            Each("Update");
            Invoker.Tick();
            Coroutines.Tick();
            s_Context.Drain();
            try { DG.Tweening.DOTween.StandInUpdate(Time.deltaTime); }
            catch (Exception e) { Debug.LogException(e); }
            try { Unity.Entities.StandInLoop.Tick(); }
            catch (Exception e) { Debug.LogException(e); }
            Each("LateUpdate");
            s_Context.Drain();
            Coroutines.EndOfFrame();
            ProcessDestroys();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        // Unity's Script Execution Order (project settings): type full name -> order, lower first,
        // default 0, read from <Assets>/ScriptExecutionOrder.json.
        static Dictionary<string, int> s_ExecutionOrder;
        static int ExecutionOrder(Behaviour b)
        {
            if (s_ExecutionOrder == null)
            {
                string path = System.IO.Path.Combine(Settings.AssetsPath, "ScriptExecutionOrder.json");
                s_ExecutionOrder = System.IO.File.Exists(path)
                    ? Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(path)).ToObject<Dictionary<string, int>>()
                    : new Dictionary<string, int>();
            }
            return s_ExecutionOrder.TryGetValue(b.GetType().FullName, out var order) ? order : 0;
        }

        static void Each(string message)
        {
            foreach (var b in System.Linq.Enumerable.OrderBy(s_Behaviours, ExecutionOrder))
            {
                if (b.m_Started && b.m_EnabledCalled && !b.m_Destroyed
                    && !s_DestroyedThisFrame.Contains(b) && !s_DestroyedThisFrame.Contains(b.gameObject)) Lifecycle.Call(b, message);
            }
        }

        static void ProcessDestroys()
        {
            if (s_Destroys.Count > 0)
            {
                var due = s_Destroys.FindAll(d => d.at <= Time.time);
                s_Destroys.RemoveAll(d => d.at <= Time.time);
                foreach (var d in due) if (!Object.IsNull(d.obj)) d.obj.DestroyNow();
            }
            s_DestroyedThisFrame.Clear();
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        // Sends OnApplicationPause(paused) to every active script.
        public static void Pause(bool paused)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Destroyed || !b.isActiveAndEnabled) continue;
                var m = Messages.Find(b.GetType(), "OnApplicationPause", 1);
                if (m != null) Messages.Call(b, m, paused);
            }
        }

        // Sends OnApplicationQuit to every active script, then destroys every object as Unity does on exit.
        public static void Quit()
        {
            InstallContext();
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.isActiveAndEnabled) Lifecycle.Call(b, "OnApplicationQuit");
            s_Context.Drain();
            PlayerPrefs.Save();
            foreach (var go in RootObjects(0)) go.DestroyNow();
            ProcessDestroys();
        }

        // Drops every object and all engine state (for tests).
        public static void Reset()
        {
            DG.Tweening.DOTween.StandInReset();
            Unity.Entities.World.DisposeAllWorlds();
            foreach (var go in s_Objects) { go.m_Destroyed = true; foreach (var c in go.m_Components) c.m_Destroyed = true; }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Destroys.Clear();
            s_DestroyedThisFrame.Clear();
            s_ExecutionOrder = null;
            Coroutines.Reset();
            Invoker.Reset();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
            ActiveSceneHandle = 1;
            s_Context?.Clear();
            PlayerPrefs.StandInReload();
            Views.Reset();
        }
    }

    // Runs posted continuations on the main thread during the frame, as Unity's context does.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal readonly Thread m_Thread = Thread.CurrentThread;
        readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) { m_Queue.Enqueue((d, state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == m_Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                m_Queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        internal void Drain()
        {
            int n = m_Queue.Count;
            while (n-- > 0 && m_Queue.TryDequeue(out var item))
            {
                try { item.cb(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear() { while (m_Queue.TryDequeue(out _)) { } }
    }
}
