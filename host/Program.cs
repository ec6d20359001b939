// The part of Unity that starts the game: open the boot scene, run frames, quit.
// Usage: Torrevan.Host [frames] [--realtime] [--tap X,Y@FRAME ...]
//   frames      stop after this many frames (default: run until the game calls Application.Quit)
//   --realtime  wait between frames so that game time follows the wall clock
//   --tap       the player taps the screen point (X,Y) (pixels, origin bottom left) at that frame
// Settings (folders, platform, frame step, server host) come from TORREVAN_* environment variables,
// see StandIn.Settings; TORREVAN_LOCAL_SERVERS=1 starts the local server stand-ins. The log goes to stdout.
using System;
using System.Diagnostics;
using System.Threading;

namespace Torrevan.Host
{
    public static class Program
    {
        public const string BootScene = "Launcher";

        public static int Main(string[] args)
        {
            int frames = -1;
            bool realtime = false;
            var taps = new System.Collections.Generic.List<(int frame, UnityEngine.Vector2 point)>();
            for (int a = 0; a < args.Length; a++)
            {
                if (args[a] == "--realtime") realtime = true;
                else if (int.TryParse(args[a], out var n) && n >= 0) frames = n;
                else if (args[a] == "--tap" && a + 1 < args.Length && TryParseTap(args[++a], out var tap)) taps.Add(tap);
                else { Console.Error.WriteLine("usage: Torrevan.Host [frames] [--realtime] [--tap X,Y@FRAME ...]"); return 2; }
            }

            // Unity loads the game's script assembly before the first scene; the views name its types.
            System.Reflection.Assembly.Load("Torrevan");

            // The local stand-ins of the servers the game talks to (TORREVAN_LOCAL_SERVERS=1).
            using (StandIn.Servers.LocalServer.StartIfAsked())
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(BootScene);

                var clock = Stopwatch.StartNew();
                for (int i = 0; (frames < 0 || i < frames) && !StandIn.Engine.QuitRequested; i++)
                {
                    foreach (var tap in taps)
                        if (tap.frame == i) StandIn.Touchscreen.Tap(tap.point);
                    StandIn.Engine.Frame();
                    if (realtime)
                    {
                        var wait = TimeSpan.FromSeconds(UnityEngine.Time.realtimeSinceStartup) - clock.Elapsed;
                        if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                    }
                }

                StandIn.Engine.Quit();
            }
            return 0;
        }

        static bool TryParseTap(string text, out (int frame, UnityEngine.Vector2 point) tap)
        {
            tap = default;
            var at = text.Split('@');
            var xy = at[0].Split(',');
            if (at.Length != 2 || xy.Length != 2 || !float.TryParse(xy[0], out var x) || !float.TryParse(xy[1], out var y)
                || !int.TryParse(at[1], out var frame)) return false;
            tap = (frame, new UnityEngine.Vector2(x, y));
            return true;
        }
    }
}
