// Stand-in for UnityEngine (Unity engine): PlayerPrefs, kept in a JSON file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> s_Values;

        static string FilePath { get { return Path.Combine(StandIn.Settings.DataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JToken> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, JToken>();
                if (File.Exists(FilePath))
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties()) s_Values[p.Name] = p.Value;
                Debug.Log("[StandIn] PlayerPrefs " + FilePath + ": " + s_Values.Count + " keys");
                return s_Values;
            }
        }

        public static void SetString(string key, string value) { Values[key] = new JValue(value); }
        public static void SetInt(string key, int value) { Values[key] = new JValue(value); }
        public static void SetFloat(string key, float value) { Values[key] = new JValue(value); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v.Type == JTokenType.Float ? (float)v : defaultValue;
        }

        public static void DeleteAll() { Values.Clear(); }

        /// <summary>
        /// Values reach the file only through this call, whereas Unity also writes preferences when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            var o = new JObject();
            foreach (var kv in Values) o[kv.Key] = kv.Value;
            Directory.CreateDirectory(StandIn.Settings.DataPath);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, o.ToString());
            File.Move(tmp, FilePath, true);
        }

        // Forget the loaded values so the next access reads the file again (tests).
        internal static void StandInReload() { s_Values = null; }
    }
}
