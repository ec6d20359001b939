// The part of Unity that starts the game: open the boot scene, run frames, quit.
// Usage: Torrevan.Host [frames] [--realtime]
//   frames      stop after this many frames (default: run until the game calls Application.Quit)
//   --realtime  wait between frames so that game time follows the wall clock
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
            foreach (var a in args)
            {
                if (a == "--realtime") realtime = true;
                else if (int.TryParse(a, out var n) && n >= 0) frames = n;
                else { Console.Error.WriteLine("usage: Torrevan.Host [frames] [--realtime]"); return 2; }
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
    }
}
