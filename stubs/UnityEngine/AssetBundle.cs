// Stand-in for the Unity engine (UnityEngine.AssetBundle): reads a plain placeholder bundle file, not the
// engine's binary format, and makes blank assets of the types it names.
//
// Placeholder bundle file (JSON):
//   {"assets":{"logo_zwarfareDA":"Texture2D",
//              "eu":"FontsLibrary",
//              "soundsmap":{"type":"GameObject","components":["SoundsMap"]}}}
// "assets" maps each asset name to its type name (a string), or to {"type":..., "components":[...]} for a
// GameObject holding the named components. Type names are looked up by full or short name across the loaded
// assemblies. Asset names match case-insensitively, as in the engine. A file that is not such JSON is a
// bundle with no assets.
//
// Assets are made on first load through AssetFactory (default: CreateBlankAsset) and kept: every load of the
// same asset from the same bundle gives the same object; Unload(true) destroys them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        static readonly Dictionary<string, Type> s_TypeCache = new Dictionary<string, Type>();
        static GameObject s_PrefabHolder;
        [ThreadStatic] static Type[] s_PendingComponents;

        /// <summary>Makes the asset of the given name and type (for a GameObject entry, its components are added
        /// by CreateBlankAsset, which a replacement should call). Settable, e.g. to fill serialized fields.</summary>
        public static Func<string, Type, Object> AssetFactory = CreateBlankAsset;

        sealed class AssetEntry
        {
            public string Name;
            public Type Type;
            public Type[] Components;
            public Object Made;
        }

        byte[] m_Bytes;
        string m_Path;
        // Declared asset names (lower-cased) to their entries, in file order.
        readonly Dictionary<string, AssetEntry> m_Entries = new Dictionary<string, AssetEntry>();
        readonly List<AssetEntry> m_Order = new List<AssetEntry>();

        internal AssetBundle() { }

        /// <summary>Path of the file the bundle came from (null for one loaded from memory).</summary>
        internal string path { get { return m_Path; } }
        internal byte[] bytes { get { return m_Bytes; } }

        /// <summary>
        /// Always false in this stub, unlike Unity, where a bundle built from scenes reports true;
        /// GetAllScenePaths here is likewise always empty.
        /// </summary>
        public bool isStreamedSceneAssetBundle { get { return false; } }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0u, 0UL); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0UL); }
        /// <summary>
        /// The crc argument is ignored in this stub, unlike Unity, which fails the load when a
        /// non-zero crc does not match the content. This stub also has no check that the same
        /// bundle is already loaded: Unity refuses that second load and returns null, while here
        /// every call adds another bundle to the loaded list.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            byte[] data = File.ReadAllBytes(path);
            if (offset > 0 && offset < (ulong)data.Length)
            {
                var rest = new byte[data.Length - (int)offset];
                Array.Copy(data, (int)offset, rest, 0, rest.Length);
                data = rest;
            }
            var bundle = new AssetBundle { m_Path = path, name = Path.GetFileName(path) };
            bundle.ReadEntries(data);
            lock (s_Loaded) s_Loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0u, 0UL); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0UL); }
        /// <summary>
        /// This stub loads synchronously and the request is already done when returned, unlike
        /// Unity, which loads in the background and completes the request later.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var request = new AssetBundleCreateRequest(LoadFromFile(path, crc, offset));
            request.MarkDone();
            return request;
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0u); }
        /// <summary>
        /// The crc argument is ignored here, as in LoadFromFile, unlike Unity, which checks a
        /// non-zero crc against the data.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null || binary.Length == 0) return null;
            var bundle = new AssetBundle { m_Bytes = binary };
            bundle.ReadEntries(binary);
            lock (s_Loaded) s_Loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return LoadFromMemoryAsync(binary, 0u); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc)
        {
            var request = new AssetBundleCreateRequest(LoadFromMemory(binary, crc));
            request.MarkDone();
            return request;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            lock (s_Loaded) return s_Loaded.ToArray();
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in GetAllLoadedAssetBundles()) b.Unload(unloadAllObjects);
        }

        // ---- reading the placeholder file ----

        void ReadEntries(byte[] data)
        {
            JObject root;
            try
            {
                int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                root = JObject.Parse(Encoding.UTF8.GetString(data, start, data.Length - start));
            }
            catch (Exception)
            {
                Debug.LogWarning("AssetBundle " + (m_Path ?? "(memory)") + " is not a placeholder bundle file; it has no assets.");
                return;
            }
            var assets = root["assets"] as JObject;
            if (assets == null) return;
            foreach (var prop in assets.Properties())
            {
                string typeName = null;
                var components = new List<Type>();
                if (prop.Value.Type == JTokenType.String) typeName = (string)prop.Value;
                else if (prop.Value is JObject)
                {
                    typeName = (string)prop.Value["type"];
                    var list = prop.Value["components"] as JArray;
                    if (list != null)
                        foreach (var c in list)
                        {
                            var ct = ResolveType((string)c);
                            if (ct != null && typeof(Component).IsAssignableFrom(ct)) components.Add(ct);
                            else Debug.LogError("AssetBundle " + name + ": asset " + prop.Name + " names unknown component " + c);
                        }
                }
                var type = ResolveType(typeName ?? "GameObject");
                if (type == null || !typeof(Object).IsAssignableFrom(type))
                {
                    Debug.LogError("AssetBundle " + name + ": asset " + prop.Name + " has unknown type " + typeName);
                    continue;
                }
                var entry = new AssetEntry { Name = prop.Name, Type = type, Components = components.ToArray() };
                string key = prop.Name.ToLowerInvariant();
                if (m_Entries.ContainsKey(key)) continue;
                m_Entries.Add(key, entry);
                m_Order.Add(entry);
            }
        }

        /// <summary>A type by full or short name across the loaded assemblies (engine objects first).</summary>
        static Type ResolveType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            Type found;
            lock (s_TypeCache)
                if (s_TypeCache.TryGetValue(typeName, out found) && found != null) return found;
            found = typeof(Object).Assembly.GetType("UnityEngine." + typeName) ?? typeof(Object).Assembly.GetType(typeName);
            if (found == null)
            {
                Type byShortName = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                    catch (Exception) { continue; }
                    foreach (var t in types)
                    {
                        if (t == null || !typeof(Object).IsAssignableFrom(t)) continue;
                        if (t.FullName == typeName) { found = t; break; }
                        if (byShortName == null && t.Name == typeName) byShortName = t;
                    }
                    if (found != null) break;
                }
                if (found == null) found = byShortName;
            }
            if (found != null) lock (s_TypeCache) s_TypeCache[typeName] = found;
            return found;
        }

        // ---- making assets ----

        /// <summary>The default AssetFactory: a blank asset of the type. A ScriptableObject through CreateInstance;
        /// a GameObject kept under a hidden inactive holder for the whole run (so its components do not run, and
        /// its copies start active) with the entry's components added; any other object by its constructor.</summary>
        public static Object CreateBlankAsset(string assetName, Type type)
        {
            if (type == null) return null;
            Object made;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) made = ScriptableObject.CreateInstance(type);
            else if (type == typeof(GameObject))
            {
                var go = new GameObject(assetName);
                go.transform.SetParent(PrefabHolder(), false);
                var components = s_PendingComponents;
                if (components != null) foreach (var c in components) go.AddComponent(c);
                made = go;
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                var go = (GameObject)CreateBlankAsset(assetName, typeof(GameObject));
                made = go.GetComponent(type) ?? go.AddComponent(type);
            }
            else
            {
                try { made = (Object)Activator.CreateInstance(type, true); }
                catch (Exception e)
                {
                    Debug.LogError("AssetBundle: cannot make a blank " + type.Name + " for " + assetName + ": " + e.GetBaseException().Message);
                    return null;
                }
            }
            if (made != null) made.name = assetName;
            return made;
        }

        static Transform PrefabHolder()
        {
            if (s_PrefabHolder == null)
            {
                s_PrefabHolder = new GameObject("[asset bundle prefabs]");
                s_PrefabHolder.SetActive(false);
                DontDestroyOnLoad(s_PrefabHolder);
            }
            return s_PrefabHolder.transform;
        }

        Object Make(AssetEntry entry)
        {
            if (entry.Made != null) return entry.Made;
            var factory = AssetFactory ?? CreateBlankAsset;
            var previous = s_PendingComponents;
            s_PendingComponents = entry.Components;
            try { entry.Made = factory(entry.Name, entry.Type); }
            finally { s_PendingComponents = previous; }
            if (entry.Made is GameObject)
            {
                // A factory that made its GameObject without CreateBlankAsset still gets the entry's components.
                var go = (GameObject)entry.Made;
                foreach (var c in entry.Components) if (go.GetComponent(c) == null) go.AddComponent(c);
            }
            return entry.Made;
        }

        /// <summary>The asset as the type asked for: itself, or for a GameObject asked as a component, that component.</summary>
        static Object As(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type == null || type.IsInstanceOfType(asset)) return asset;
            var go = asset as GameObject;
            if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        AssetEntry Find(string assetName)
        {
            if (assetName == null) return null;
            AssetEntry entry;
            if (m_Entries.TryGetValue(assetName.ToLowerInvariant(), out entry)) return entry;
            // The engine also accepts the asset's path inside the bundle, e.g. "assets/x/name.prefab".
            string shortName = Path.GetFileNameWithoutExtension(assetName).ToLowerInvariant();
            return m_Entries.TryGetValue(shortName, out entry) ? entry : null;
        }

        // ---- the engine's API ----

        public bool Contains(string name) { return Find(name) != null; }

        /// <summary>
        /// Here the names are the bare asset names from the placeholder file, lower-cased. Unity
        /// returns each asset's full lower-cased path inside the bundle, such as a name under an
        /// assets folder with its extension.
        /// </summary>
        public string[] GetAllAssetNames()
        {
            var names = new string[m_Order.Count];
            for (int i = 0; i < names.Length; i++) names[i] = m_Order[i].Name.ToLowerInvariant();
            return names;
        }

        public string[] GetAllScenePaths() { return new string[0]; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new ArgumentNullException("name");
            var entry = Find(name);
            if (entry == null) return null;
            return As(Make(entry), type ?? typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        /// <summary>
        /// The asset is loaded at once and the request comes back already done, unlike Unity, which
        /// loads asynchronously.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var asset = LoadAsset(name, type);
            var request = new AssetBundleRequest(asset, asset == null ? new Object[0] : new[] { asset });
            request.MarkDone();
            return request;
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object
        {
            var all = LoadAllAssets(typeof(T));
            var typed = new T[all.Length];
            for (int i = 0; i < all.Length; i++) typed[i] = (T)all[i];
            return typed;
        }
        public Object[] LoadAllAssets(Type type)
        {
            var list = new List<Object>();
            foreach (var entry in m_Order.ToArray())
            {
                var asset = As(Make(entry), type ?? typeof(Object));
                if (asset != null) list.Add(asset);
            }
            return list.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return LoadAllAssetsAsync(typeof(T)); }
        /// <summary>
        /// As with LoadAssetAsync, this stub loads everything synchronously before returning a
        /// request that is already done.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var all = LoadAllAssets(type);
            var request = new AssetBundleRequest(all.Length > 0 ? all[0] : null, all);
            request.MarkDone();
            return request;
        }

        /// <summary>
        /// Only the main asset is returned in this stub, unlike Unity, which also returns the
        /// asset's sub-assets, such as the sprites inside a texture.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name)
        {
            var asset = LoadAsset(name);
            return asset == null ? new Object[0] : new[] { asset };
        }

        /// <summary>With unloadAllLoadedObjects the assets loaded from the bundle are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_Loaded) s_Loaded.Remove(this);
            m_Bytes = null;
            foreach (var entry in m_Order)
            {
                if (unloadAllLoadedObjects && entry.Made != null)
                    Destroy(entry.Made is Component ? ((Component)entry.Made).gameObject : entry.Made);
                entry.Made = null;
            }
            m_Entries.Clear();
            m_Order.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle m_Bundle;
        internal AssetBundleCreateRequest(AssetBundle bundle) { m_Bundle = bundle; }
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object m_Asset;
        readonly Object[] m_AllAssets;
        internal AssetBundleRequest(Object asset, Object[] allAssets) { m_Asset = asset; m_AllAssets = allAssets ?? new Object[0]; }
        public Object asset { get { return m_Asset; } }
        public Object[] allAssets { get { return m_AllAssets; } }
    }
}
