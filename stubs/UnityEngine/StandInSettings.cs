// Stand-in for UnityEngine (Unity engine): the settings a Unity build fixes at build time (folders, platform, frame step, server host), read once from environment variables.
using System;
using System.IO;
using UnityEngine;

namespace StandIn
{
    public static class Settings
    {
        // Folder with what a build ships (StreamingAssets, views, catalog). TORREVAN_ASSETS.
        public static string AssetsPath { get; set; } = Env("TORREVAN_ASSETS") ?? FindAssets();
        // Folder of the device's writable data (persistentDataPath, PlayerPrefs file). TORREVAN_DATA.
        public static string DataPath { get; set; } = Env("TORREVAN_DATA") ?? Path.Combine(Path.GetTempPath(), "torrevan-data");
        // RuntimePlatform name. TORREVAN_PLATFORM, desktop by default.
        public static RuntimePlatform Platform { get; set; } = ParseEnum("TORREVAN_PLATFORM", RuntimePlatform.WindowsPlayer);
        // Seconds of game time per frame. TORREVAN_FRAME_STEP.
        public static float FrameStep { get; set; } = ParseFloat("TORREVAN_FRAME_STEP", 1f / 30f);
        // host:port of the local stand-in servers the code's server settings point at. TORREVAN_SERVER_HOST.
        public static string ServerHost { get; set; } = Env("TORREVAN_SERVER_HOST") ?? "127.0.0.1:8780";
        // Device language. TORREVAN_LANGUAGE (SystemLanguage name); default from the current UI culture.
        public static SystemLanguage Language { get; set; } = ParseEnum("TORREVAN_LANGUAGE", LanguageFromCulture());
        // Application.version. TORREVAN_VERSION.
        public static string Version { get; set; } = Env("TORREVAN_VERSION") ?? "1.0.0";
        // Application.internetReachability. TORREVAN_REACHABILITY (NetworkReachability name).
        public static NetworkReachability Reachability { get; set; } = ParseEnum("TORREVAN_REACHABILITY", NetworkReachability.ReachableViaLocalAreaNetwork);
        // Screen.width/height in pixels. TORREVAN_SCREEN_WIDTH, TORREVAN_SCREEN_HEIGHT (a phone's 1080x1920 by default).
        public static int ScreenWidth { get; set; } = (int)ParseFloat("TORREVAN_SCREEN_WIDTH", 1080f);
        public static int ScreenHeight { get; set; } = (int)ParseFloat("TORREVAN_SCREEN_HEIGHT", 1920f);

        public static string StreamingAssetsPath { get { return Path.Combine(AssetsPath, "StreamingAssets"); } }

        static string Env(string name)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        static T ParseEnum<T>(string name, T def) where T : struct
        {
            var v = Env(name);
            return v != null && Enum.TryParse(v, true, out T r) ? r : def;
        }

        static float ParseFloat(string name, float def)
        {
            var v = Env(name);
            return v != null && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var r) && r > 0f ? r : def;
        }

        static string FindAssets()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    var a = Path.Combine(d.FullName, "Assets");
                    if (Directory.Exists(a)) return a;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }

        static SystemLanguage LanguageFromCulture()
        {
            var c = System.Globalization.CultureInfo.CurrentUICulture;
            switch (c.TwoLetterISOLanguageName)
            {
                case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                case "en": return SystemLanguage.English;
                case "ja": return SystemLanguage.Japanese;
                case "ko": return SystemLanguage.Korean;
                case "de": return SystemLanguage.German;
                case "fr": return SystemLanguage.French;
                case "es": return SystemLanguage.Spanish;
                case "ru": return SystemLanguage.Russian;
                case "pt": return SystemLanguage.Portuguese;
                case "it": return SystemLanguage.Italian;
                default: return SystemLanguage.Unknown;
            }
        }
    }
}
