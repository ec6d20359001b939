using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fenleno.Data;
using Torrevan.Common;
using Torrevan.ECS;
using Torrevan.UI;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using Xunit;

namespace Torrevan.Tests
{
    /// <summary>
    /// Starts the game as host/Program.cs does: Launcher scene, frames until Login, the Start button,
    /// frames until the world has placed its stage. Each boot is a fresh one.
    /// </summary>
    public static class GameBoot
    {
        public const int FrameCap = 3000;
        public const string InitFinishLog = "TorrevanWorld init finish.";

        /// <summary>Every line the game logged since the last boot.</summary>
        public static readonly List<string> Log = new List<string>();

        static GameBoot()
        {
            Debug.StandInLogged += (type, text) => { lock (Log) Log.Add(type == LogType.Log ? text : type + ": " + text); };
        }

        public static TorrevanWorld Game => TorrevanWorld.ActiveWorld;

        /// <summary>Boots to the Login scene with a fresh data folder, or the given one (to play on from its save).</summary>
        public static GSLogin ToLogin(string dataPath = null, [CallerFilePath] string here = "")
        {
            // The last boot's world goes as the game drops it; the Launcher's once-per-process flag is cleared.
            Game?.Destroy();
            StandIn.Settings.AssetsPath = System.Environment.GetEnvironmentVariable("TORREVAN_ASSETS")
                ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "Assets"));
            StandIn.Settings.DataPath = dataPath ?? Directory.CreateTempSubdirectory("torrevan-test-").FullName;
            StandIn.Engine.Reset();
            typeof(Launcher).GetField("initFlag", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            lock (Log) Log.Clear();

            UnityEngine.SceneManagement.SceneManager.LoadScene("Launcher");
            GSLogin login = null;
            FramesUntil(() => (login = UnityEngine.Object.FindObjectOfType<GSLogin>()) != null, "the Login scene");
            return login;
        }

        /// <summary>
        /// ToLogin, then the Start button, then frames until the world has finished its init. With stageCfgFrames, the
        /// stage file is read that many frames after the world has loaded its save (the config loader holds it).
        /// </summary>
        public static TorrevanWorld Start(string dataPath = null, int stageCfgFrames = 0)
        {
            ToLogin(dataPath).transform.Find("StartButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            if (stageCfgFrames > 0)
            {
                var configs = Fenleno.Utils.Singleton<Fenleno.Data.ConfigTool>.Instance;
                FramesUntil(() => Game != null && configs.allItems.Count == 0, "the tables read");
                Assert.False(Game.IsPlaying); // so the stage file is not asked for yet
                int perFrame = configs.maxAsyncLoadCountPerFrame;
                configs.maxAsyncLoadCountPerFrame = 0;
                FramesUntil(() => Game.IsPlaying, "the save loaded");
                Frames(stageCfgFrames);
                configs.maxAsyncLoadCountPerFrame = perFrame;
            }
            FramesUntil(() => Logged(InitFinishLog), "\"" + InitFinishLog + "\"");
            return Game;
        }

        public static bool Logged(string text)
        {
            lock (Log) return Log.Contains(text);
        }

        /// <summary>
        /// Runs frames until done() holds; fails with the logged errors past the frame cap. File and web
        /// loads finish on other threads in wall time, so past 100 frames each frame also waits 1 ms, and
        /// the cap holds only once 10 s have passed too.
        /// </summary>
        public static void FramesUntil(Func<bool> done, string what, int cap = FrameCap)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; !done(); i++)
            {
                if (i >= cap && clock.Elapsed.TotalSeconds > 10)
                {
                    string log;
                    lock (Log) log = string.Join("\n", Log.Where(l => l.StartsWith("Error:") || l.StartsWith("Exception:")).Take(10).DefaultIfEmpty("(no errors; last lines:)").Concat(Log.TakeLast(3)));
                    Assert.Fail($"no {what} after {i} frames. Logged:\n{log}");
                }
                StandIn.Engine.Frame();
                if (i >= 100) System.Threading.Thread.Sleep(1);
            }
        }

        public static void Frames(int n) { StandIn.Engine.RunFrames(n); }

        /// <summary>Frames for at least the given seconds of game time.</summary>
        public static void Seconds(float s) { Frames((int)Math.Ceiling(s / StandIn.Settings.FrameStep) + 1); }

        /// <summary>Live (not prefab) entities with T.</summary>
        public static Entity[] All<T>() => Game.entityManager.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray();

        public static T Get<T>(Entity e) where T : struct, IComponentData => Game.entityManager.GetComponentData<T>(e);

        public static void Set<T>(Entity e, T value) where T : struct, IComponentData => Game.entityManager.SetComponentData(e, value);

        public static CellData Cell(int row, int col) => Game.GetGridData().GetCellData(Game.entityManager, row, col);

        public static BigNumber Gold => Game.GetSingleton<BagData>().gold;

        /// <summary>Sets the bag's gold and marks the currency dirty, as the game's own gold changes do.</summary>
        public static void SetGold(BigNumber gold)
        {
            var bag = Game.GetSingleton<BagData>();
            bag.gold = gold;
            bag.isCurrencyDirty = true;
            Game.SetSingleton(bag);
        }

        /// <summary>The screen point of a world position (main camera).</summary>
        public static Vector2 ScreenPoint(Vector3 world) { var p = Camera.main.WorldToScreenPoint(world); return new Vector2(p.x, p.y); }
        public static Vector2 ScreenPoint(Entity e) => ScreenPoint(((Component)Game.entityController.GetDisplayer(e)).transform.position);
        public static Vector2 ScreenPoint(int row, int col) => ScreenPoint(Game.grid.planet.PolarToCartesian(Game.grid.GetCell(row, col).stickPosition, Game.grid.planet.radius));

        /// <summary>A tap at a screen point, then the frames it takes (3).</summary>
        public static void Tap(Vector2 screenPoint) { StandIn.Touchscreen.Tap(screenPoint); Frames(3); }

        /// <summary>A tap on a UI object: its canvas's UI camera gives its screen point (none, an overlay canvas: its position).</summary>
        public static void Tap(Transform uiObject)
        {
            var camera = uiObject.GetComponentInParent<Canvas>()?.worldCamera;
            Tap(camera ? camera.WorldToScreenPoint(uiObject.position) : uiObject.position);
        }

        /// <summary>A tap on the entity's displayer, through the touch screen.</summary>
        public static void Tap(Entity e) => Tap(ScreenPoint(e));

        /// <summary>A tap on a world object (e.g. a building's world-space button).</summary>
        public static void TapWorld(Vector3 world) => Tap(ScreenPoint(world));

        /// <summary>
        /// Touch the worker, move the finger to the screen point over ten frames, hold it there (frames), lift. The
        /// workers keep working meanwhile: a drop on a worker that may walk off wants a short hold.
        /// </summary>
        public static void Drag(Entity worker, Vector2 to, int hold = 30)
        {
            Vector2 from = ScreenPoint(worker);
            StandIn.Touchscreen.Touch(TouchPhase.Began, from);
            Frames(1);
            for (int i = 1; i <= 10; i++) { StandIn.Touchscreen.Touch(TouchPhase.Moved, Vector2.Lerp(from, to, i / 10f)); Frames(1); }
            Frames(hold);
            StandIn.Touchscreen.Touch(TouchPhase.Ended, to);
            Frames(3);
        }

        /// <summary>A tap on the entity's displayer: the OnClick message ClickEntitySystem sends.</summary>
        public static void Click(Entity e) { Game.entityController.GetDisplayer(e).SendMessage("OnClick"); }

        /// <summary>Empty cells of the current stage rows.</summary>
        public static IEnumerable<CellData> EmptyCells()
        {
            var stage = Game.GetSingleton<StageData>();
            for (int row = stage.currentStageRowBottom; row <= stage.currentStageRowTop; row++)
                for (int col = 0; col < Game.GetGridData().columnCount; col++)
                    if (Cell(row, col).IsEmpty()) yield return Cell(row, col);
        }

        /// <summary>Queues a worker as an opened crate does (aimed at target's entity, if any) and runs the frame that spawns it.</summary>
        public static Entity SpawnWorker(CellData cell, int level, CellData target = default)
        {
            Game.entityManager.GetBuffer<SpawnWorkerData>(Game.singletonEntity).Add(new SpawnWorkerData
            {
                row = cell.row, col = cell.col, id = 0, level = level,
                targetPosition = target.entity == Entity.Null ? new Unity.Mathematics.int2(-1, -1) : target.Position
            });
            Frames(1);
            return Cell(cell.row, cell.col).entity;
        }
    }
}
