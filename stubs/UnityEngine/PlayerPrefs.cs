// Stand-in for UnityEngine's PlayerPrefs (the engine is not rebuilt): typed keys kept in persistentDataPath/playerprefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store _store;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Store Data
        {
            get
            {
                if (_store == null)
                    _store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return _store;
            }
        }

        static T Get<T>(Dictionary<string, T> d, string key, T defaultValue) { return d.TryGetValue(key, out var v) ? v : defaultValue; }
        static void Set<T>(Dictionary<string, T> d, string key, T value)
        {
            DeleteKey(key); // a key holds one type at a time
            d[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(Data.Ints, key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(Data.Floats, key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(Data.Strings, key, defaultValue); }
        public static void SetInt(string key, int value) { Set(Data.Ints, key, value); }
        public static void SetFloat(string key, float value) { Set(Data.Floats, key, value); }
        public static void SetString(string key, string value) { Set(Data.Strings, key, value); }
        public static bool HasKey(string key) { return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            Data.Ints.Remove(key);
            Data.Floats.Remove(key);
            Data.Strings.Remove(key);
        }
        public static void DeleteAll() { _store = new Store(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data)); }
    }
}
