// Stand-in for Unity's PlayerPrefs: typed key/value pairs kept in Player.DataPath/PlayerPrefs.json, written
// on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Int = new Dictionary<string, int>();
            public Dictionary<string, float> Float = new Dictionary<string, float>();
            public Dictionary<string, string> String = new Dictionary<string, string>();
        }

        static Store s_store;
        static string s_file;

        static string FilePath { get { return Path.Combine(Player.DataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (s_store == null || s_file != FilePath)
                {
                    s_file = FilePath;
                    s_store = File.Exists(s_file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_file)) ?? new Store() : new Store();
                }
                return s_store;
            }
        }

        internal static void Reload() { s_store = null; }

        public static bool HasKey(string key)
        {
            return Data.Int.ContainsKey(key) || Data.Float.ContainsKey(key) || Data.String.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return Data.Int.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            float v;
            return Data.Float.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Data.String.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { Remove(key); Data.Int[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.Float[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.String[key] = value; Save(); }

        public static void DeleteKey(string key) { Remove(key); Save(); }

        public static void DeleteAll()
        {
            s_store = new Store();
            s_file = FilePath;
            Save();
        }

        public static void Save()
        {
            Store data = Data;
            Directory.CreateDirectory(Player.DataPath);
            string tmp = s_file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(data, Formatting.Indented));
            File.Move(tmp, s_file, true);
        }

        static void Remove(string key)
        {
            Data.Int.Remove(key);
            Data.Float.Remove(key);
            Data.String.Remove(key);
        }
    }
}
