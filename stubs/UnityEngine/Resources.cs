// Stand-in for the Unity engine (UnityEngine.Resources): loads files from the Resources/ folder (EngineLoop.ResourcesRoot).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal static void ClearCache() { s_Cache.Clear(); }

        /// The file for a Resources path: "<root>/<path>.<any extension>" (exact case first).
        internal static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            string dir = Path.Combine(EngineLoop.ResourcesRoot, Path.GetDirectoryName(path) ?? "");
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            string caseless = null;
            foreach (var f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                var n = Path.GetFileNameWithoutExtension(f);
                if (n == stem) return f;
                if (caseless == null && string.Equals(n, stem, StringComparison.OrdinalIgnoreCase)) caseless = f;
            }
            return caseless;
        }

        static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            // Any file asked for as a plain Object becomes a TextAsset of its raw bytes, unlike
            // Unity, which returns the asset's own type, such as a texture.
            if (type == null || type == typeof(Object) || type == typeof(TextAsset))
                return new TextAsset(name, File.ReadAllBytes(file));
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                if (so == null) return null;
                so.name = name;
                if (file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                return so;
            }
            // Prefabs never load here, since components and GameObjects give null, unlike Unity,
            // which loads a prefab as a GameObject.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type.IsAbstract) return null;
            try
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + "|" + path;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
            var file = FindFile(path);
            if (file == null) return null;
            var o = LoadFile(file, type);
            if (o != null && !type.IsInstanceOfType(o)) o = null;
            if (o != null) s_Cache[key] = o;
            return o;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (var o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            var dir = Path.Combine(EngineLoop.ResourcesRoot, (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return list.ToArray();
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var f in files)
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                var rel = f.Substring(EngineLoop.ResourcesRoot.Length).Replace('\\', '/').Trim('/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                var o = Load(rel, systemTypeInstance);
                if (o != null) list.Add(o);
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest();
            // The load runs at once and the request is already done when returned, unlike Unity,
            // where it finishes over later frames.
            r.m_Asset = Load(path, type);
            r.MarkDone();
            return r;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (ReferenceEquals(assetToUnload, null)) return;
            foreach (var kv in new List<KeyValuePair<string, Object>>(s_Cache))
                if (ReferenceEquals(kv.Value, assetToUnload)) s_Cache.Remove(kv.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed, and the operation comes back already complete.
            var op = new AsyncOperation();
            op.MarkDone();
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(true); }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type, true); }
    }
}
