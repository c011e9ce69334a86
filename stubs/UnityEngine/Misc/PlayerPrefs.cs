// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file at PlayerPrefs.FilePath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public partial class PlayerPrefs
    {
        private sealed partial class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static readonly object sync = new object();
        private static Store store;
        private static string filePath;

        static PlayerPrefs()
        {
            Application.quitting += Save;
        }

        public static string FilePath
        {
            get
            {
                lock (sync)
                {
                    // FilePath is not part of Unity's PlayerPrefs; setting it drops values not yet
                    // saved, and the next access loads from the new file.
                    return filePath ??= Path.Combine(Application.persistentDataPath, "playerprefs.json");
                }
            }
            set
            {
                lock (sync)
                {
                    filePath = value;
                    store = null;
                }
            }
        }

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    string path = FilePath;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        private static void Remove(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (sync)
            {
                Store s = Data;
                Remove(s, key);
                s.ints[key] = value;
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (sync)
            {
                Store s = Data;
                Remove(s, key);
                s.floats[key] = value;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (sync)
            {
                Store s = Data;
                Remove(s, key);
                s.strings[key] = value ?? "";
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (sync)
            {
                return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
            }
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue)
        {
            lock (sync)
            {
                return Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
            }
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            lock (sync)
            {
                return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                Store s = Data;
                return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                Remove(Data, key);
            }
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                store = new Store();
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                if (store == null)
                {
                    return;
                }
                string path = FilePath;
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                string tmp = path + ".tmp";
                // Unity keeps prefs in platform storage, while this stub writes the three tables
                // as indented JSON to a temporary file and moves it over FilePath.
                File.WriteAllText(tmp, JsonConvert.SerializeObject(store, Formatting.Indented));
                File.Move(tmp, path, true);
            }
        }
    }
}
