// Stands in for Unity's engine: PlayerPrefs, a key/value store kept in a JSON file under
// Application.persistentDataPath, written on Save (and on application pause or quit).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static readonly object gate = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                        foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath),
                            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }))
                            prefs[kv.Key] = kv.Value is long l ? (int)l : kv.Value is double d ? (float)d : kv.Value;
                }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue) { lock (gate) { object v; return Prefs.TryGetValue(key, out v) && v is T t ? t : defaultValue; } }
        static void Set(string key, object value) { lock (gate) Prefs[key] = value; }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static bool HasKey(string key) { lock (gate) return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) Prefs.Remove(key); }
        public static void DeleteAll() { lock (gate) Prefs.Clear(); }

        public static void Save()
        {
            lock (gate) if (prefs != null) File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs, Formatting.Indented));
        }

        /// <summary>
        /// Drops the in-memory table without saving, so the next read or write reloads
        /// PlayerPrefs.json and any unsaved Set calls are lost. Unity's PlayerPrefs has no such
        /// member.
        /// </summary>
        internal static void Reset() { lock (gate) prefs = null; }
    }
}
