// Stand-in for Unity's Resources and TextAsset: loads from the folder Player.ResourcesPath.
// "Dir/Name" names the file Dir/Name.<ext> (names matched without regard to case):
//   .prefab                       -> a GameObject hierarchy (a prefab asset; see PrefabLoader.cs)
//   .txt .json .bytes .xml .csv   -> TextAsset
//   any other file                -> a blank placeholder of the type asked for (Texture2D, Material,
//                                    AudioClip...; untyped loads go by extension)
// Nothing there -> null. The same path and type give the same asset each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        static readonly Dictionary<string, List<Object>> s_cache = new Dictionary<string, List<Object>>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            List<Object> loaded;
            string key = path.ToLowerInvariant();
            if (!s_cache.TryGetValue(key, out loaded))
                s_cache[key] = loaded = new List<Object>();
            Object asset = loaded.Find(a => a != null && systemTypeInstance.IsInstanceOfType(a));
            if (asset == null)
            {
                asset = LoadFile(path, systemTypeInstance);
                if (asset != null) loaded.Add(asset);
            }
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_done = true }; }

        internal static void ClearCache() { s_cache.Clear(); }

        static Object LoadFile(string path, Type type)
        {
            List<string> files = Candidates(path);
            if (files.Count == 0) return null;
            bool any = type == typeof(Object);
            if (any || type == typeof(GameObject))
            {
                string prefab = files.Find(f => Ext(f) == ".prefab");
                if (prefab != null) return PrefabLoader.Load(prefab);
                if (!any) return null;
            }
            string text = files.Find(f => Array.IndexOf(s_textExtensions, Ext(f)) >= 0);
            if (type == typeof(TextAsset) || (any && text != null))
                return text == null ? null : new TextAsset(File.ReadAllBytes(text)) { name = Path.GetFileNameWithoutExtension(text) };
            if (any)
                type = PlaceholderType(Ext(files[0]));
            if (type == null || type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
                return null;
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = Path.GetFileNameWithoutExtension(files[0]);
            return placeholder;
        }

        static Type PlaceholderType(string ext)
        {
            switch (ext)
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".mat": return typeof(Material);
                case ".wav": case ".mp3": case ".ogg": return typeof(AudioClip);
                default: return null;
            }
        }

        static string Ext(string file) { return Path.GetExtension(file).ToLowerInvariant(); }

        // Files named like the path's last part, in the folder its other parts name.
        static List<string> Candidates(string path)
        {
            var result = new List<string>();
            string dir = Player.ResourcesPath;
            string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return result;
                string next = null;
                foreach (var d in Directory.GetDirectories(dir))
                    if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { next = d; break; }
                if (next == null) return result;
                dir = next;
            }
            if (!Directory.Exists(dir)) return result;
            string name = parts[parts.Length - 1];
            foreach (var f in Directory.GetFiles(dir))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && Ext(f) != ".meta")
                    result.Add(f);
            result.Sort(StringComparer.Ordinal);
            return result;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public byte[] bytes { get { return m_bytes; } }
        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }
        public override string ToString() { return text; }
    }
}
