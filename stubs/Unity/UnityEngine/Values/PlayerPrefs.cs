// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json in the working directory.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static readonly object _lock = new object();
        private static Store _store;

        private sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), FileName);

        internal static void Load()
        {
            lock (_lock)
            {
                _store = null;
                if (File.Exists(FilePath))
                {
                    _store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath));
                }
                _store ??= new Store();
                _store.ints ??= new Dictionary<string, int>();
                _store.floats ??= new Dictionary<string, float>();
                _store.strings ??= new Dictionary<string, string>();
            }
        }

        private static Store Prefs
        {
            get
            {
                if (_store == null)
                {
                    Load();
                }
                return _store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_lock)
            {
                return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (_lock)
            {
                return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (_lock)
            {
                return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (_lock)
            {
                Remove(key);
                Prefs.ints[key] = value;
                // Every set writes the whole file at once, whereas Unity keeps changes in memory
                // until Save is called or the application quits.
                Save();
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (_lock)
            {
                Remove(key);
                Prefs.floats[key] = value;
                Save();
            }
        }

        public static void SetString(string key, string value)
        {
            lock (_lock)
            {
                Remove(key);
                Prefs.strings[key] = value ?? "";
                Save();
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                string tmp = FilePath + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
                File.Move(tmp, FilePath, true);
            }
        }

        // A key holds one type at a time, as in Unity.
        private static void Remove(string key)
        {
            Prefs.ints.Remove(key);
            Prefs.floats.Remove(key);
            Prefs.strings.Remove(key);
        }
    }
}
