/* Stand-in for UnityEngine.PlayerPrefs: string, int and float values by key, kept in the JSON file
   PlayerPrefs.json under EngineHost.DataPath. The file is read on first use and written on Save
   and on every Set or Delete, so values survive a restart of the program. Thread-safe. */
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object s_lock = new object();
        static Dictionary<string, JsonElement> s_values;

        static string FilePath => System.IO.Path.Combine(EngineHost.DataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, JsonElement>();
                try
                {
                    if (System.IO.File.Exists(FilePath))
                        s_values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(FilePath)) ?? s_values;
                }
                catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_values;
            }
        }

        /// <summary>Forgets the values held in memory; the next use reads the file again.</summary>
        internal static void Unload() { lock (s_lock) s_values = null; }

        static void Set(string key, object value)
        {
            lock (s_lock)
            {
                Values[key] = JsonSerializer.SerializeToElement(value);
                Write();
            }
        }

        static bool TryGet(string key, JsonValueKind kind, out JsonElement value)
        {
            lock (s_lock) return Values.TryGetValue(key, out value) && value.ValueKind == kind;
        }

        static void Write()
        {
            System.IO.File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);
        public static void SetFloat(string key, float value) => Set(key, (double)value);

        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue) =>
            TryGet(key, JsonValueKind.String, out var v) ? v.GetString() : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) =>
            TryGet(key, JsonValueKind.Number, out var v) ? (float)v.GetDouble() : defaultValue;

        public static bool HasKey(string key)
        {
            lock (s_lock) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (s_lock) { if (Values.Remove(key)) Write(); }
        }

        public static void Save()
        {
            lock (s_lock) Write();
        }
    }
}
