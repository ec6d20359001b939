// Stand-in for UnityEngine (Unity engine): Application and Screen of a phone in portrait (1080x1920), values from StandIn.Settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
        Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    /// <summary>
    /// Unity's NetworkReachability also has ReachableViaCarrierDataNetwork, value 1, which this
    /// stub lacks and so never reports.
    /// </summary>
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public static string persistentDataPath { get { Directory.CreateDirectory(StandIn.Settings.DataPath); return StandIn.Settings.DataPath.Replace('\\', '/'); } }
        public static string streamingAssetsPath { get { return StandIn.Settings.StreamingAssetsPath.Replace('\\', '/'); } }
        public static string dataPath { get { return StandIn.Settings.AssetsPath.Replace('\\', '/'); } }
        public static RuntimePlatform platform { get { return StandIn.Settings.Platform; } }
        public static bool isMobilePlatform { get { var p = platform; return p == RuntimePlatform.Android || p == RuntimePlatform.IPhonePlayer; } }
        /// <summary>
        /// Fixed here: isEditor is always false and isPlaying always true, while Unity reports
        /// whether code runs in the editor and in play mode.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return StandIn.Settings.Version; } }
        public static SystemLanguage systemLanguage { get { return StandIn.Settings.Language; } }
        public static NetworkReachability internetReachability { get { return StandIn.Settings.Reachability; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return StandIn.Settings.ScreenWidth; } }
        public static int height { get { return StandIn.Settings.ScreenHeight; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
