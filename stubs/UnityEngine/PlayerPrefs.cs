// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed partial class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_values;
        private static string s_loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                string path = FilePath;
                if (s_values == null || s_loadedFrom != path)
                {
                    s_loadedFrom = path;
                    s_values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                        : new Dictionary<string, JsonElement>();
                }
                return s_values;
            }
        }

        internal static void ClearCache()
        {
            s_values = null;
            s_loadedFrom = null;
        }

        private static void Set(string key, JsonElement value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            // In this stub every set rewrites the whole file at once, while Unity keeps changes in
            // memory until PlayerPrefs.Save or application quit.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values));
        }

        public static int GetInt(string key, int defaultValue)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, JsonSerializer.SerializeToElement(value));
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, JsonSerializer.SerializeToElement(value));
        }
    }
}
