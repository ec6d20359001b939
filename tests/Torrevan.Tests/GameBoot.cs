// TEMPORARY stand-in by K for M's GameBoot (overwritten by mistake; M writes the real one back). Same API.
// Boots the game as host/Program.cs does and brings it into the running world, for tests that drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Torrevan.Tests
{
    public static class GameBoot
    {
        public const string InitFinishLog = "TorrevanWorld init finish.";

        // Every line the game logged since the last Start.
        public static readonly List<string> Log = new List<string>();
        static bool s_Hooked;

        // Launcher -> Login -> start button -> ThemeMain, until the world's init finished; a fresh data folder
        // unless one is given.
        public static TorrevanWorld Start(string dataPath = null)
        {
            TorrevanWorld.ActiveWorld?.Destroy();
            StandIn.Settings.AssetsPath = Environment.GetEnvironmentVariable("TORREVAN_ASSETS") ?? RepoAssets();
            StandIn.Settings.DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "torrevan-test-" + Guid.NewGuid().ToString("N"));
            StandIn.Engine.Reset();
            // The Launcher boots the app once per process (a static flag, as in Unity); a test boots it again.
            typeof(Torrevan.Common.Launcher).GetField("initFlag", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            lock (Log) Log.Clear();
            if (!s_Hooked)
            {
                s_Hooked = true;
                Debug.StandInLogged += (type, text) => { lock (Log) Log.Add(text); };
            }

            SceneManager.LoadScene("Launcher");
            FramesUntil(() => Object.FindObjectOfType<GSLogin>() != null, "the Login scene");
            Object.FindObjectOfType<GSLogin>().transform.Find("StartButton").GetComponent<Button>().onClick.Invoke();
            FramesUntil(() => Logged(InitFinishLog), "\"" + InitFinishLog + "\"");
            Frames(10);
            return TorrevanWorld.ActiveWorld;
        }

        public static bool Logged(string text)
        {
            lock (Log) return Log.Contains(text);
        }

        public static void Frames(int n)
        {
            StandIn.Engine.RunFrames(n);
        }

        public static void Seconds(float s)
        {
            Frames(Mathf.CeilToInt(s / StandIn.Settings.FrameStep));
        }

        // Runs frames until the condition holds; fails past 3000 frames.
        public static void FramesUntil(Func<bool> condition, string what)
        {
            for (int i = 0; i < 3000; i++)
            {
                if (condition()) return;
                StandIn.Engine.Frame();
            }
            if (!condition()) throw new TimeoutException("Not reached in 3000 frames: " + what);
        }

        static string RepoAssets([CallerFilePath] string thisFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Assets"));
        }
    }
}
