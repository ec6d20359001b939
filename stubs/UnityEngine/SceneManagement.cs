// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are the views Assets/Scenes/<Name>.json
// (format: stubs/UnityEngine/Views.cs). Loading a scene (Single) destroys every root object that is not
// DontDestroyOnLoad, then builds and wakes the new scene's objects, then raises the events.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;
using Newtonsoft.Json.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined; Unity also has Additive = 1.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal string m_Name;

        public string name { get { return m_Name; } }
        public bool IsValid() { return m_Handle != 0; }

        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object obj) { return obj is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        // Before any load the untitled scene (handle 1, the engine's first) is active, as in Unity.
        internal static readonly HashSet<int> s_Loaded = new HashSet<int> { 1 };
        static Scene s_Active = new Scene { m_Handle = 1, m_Name = "" };
        static int s_LastHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return s_Active; }

        internal static string ScenePath(string sceneName)
        {
            return Path.Combine(StandIn.Settings.AssetsPath, "Scenes", sceneName + ".json");
        }

        // Builds the scene at once (Unity finishes it at the next frame; the stand-in's host calls it before the first).
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            string path = ScenePath(sceneName);
            if (!File.Exists(path)) { NotInBuild(sceneName); return; }
            Load(sceneName, path, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string path = ScenePath(sceneName);
            if (!File.Exists(path)) { NotInBuild(sceneName); return null; }
            var op = new StandIn.ViewsOperation();
            // Progress is 0.9 before any loading happens, while in Unity it climbs toward 0.9 as
            // the scene loads in the background.
            op.SetProgress(0.9f);
            StandIn.Views.Schedule(() =>
            {
                if (!op.allowSceneActivation) return false;
                Load(sceneName, path, mode);
                op.Complete();
                return true;
            });
            return op;
        }

        static void NotInBuild(string sceneName)
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }

        // Unloads (Single) and builds; then activeSceneChanged and sceneLoaded. Returns the new scene.
        internal static Scene Load(string sceneName, string path, LoadSceneMode mode)
        {
            JToken view = StandIn.Views.ReadFile(path);
            var scene = new Scene { m_Handle = ++s_LastHandle, m_Name = sceneName };
            var old = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in StandIn.Engine.RootObjects(0))
                    if (!go.m_DontDestroyOnLoad) Object.DestroyImmediate(go);
                s_Loaded.Clear();
            }
            s_Loaded.Add(scene.m_Handle);
            int previous = StandIn.Engine.ActiveSceneHandle;
            StandIn.Engine.ActiveSceneHandle = scene.m_Handle;
            try { StandIn.Views.BuildScene(view, path); }
            finally { if (mode != LoadSceneMode.Single) StandIn.Engine.ActiveSceneHandle = previous; }
            if (mode == LoadSceneMode.Single || !s_Active.IsValid())
            {
                s_Active = scene;
                StandIn.Engine.ActiveSceneHandle = scene.m_Handle;
                activeSceneChanged?.Invoke(old, scene);
            }
            Debug.Log("[StandIn] scene " + sceneName + " loaded");
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        internal static void StandInReset()
        {
            s_Loaded.Clear(); s_Loaded.Add(1);
            s_Active = new Scene { m_Handle = 1, m_Name = "" };
            s_LastHandle = 1;
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
