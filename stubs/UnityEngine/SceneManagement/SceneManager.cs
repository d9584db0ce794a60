// Stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager): loads the scenes the host registered with EngineLoop.RegisterScene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string Name;
            public int BuildIndex;
            public bool IsLoaded;
        }

        sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        internal const int DontDestroyOnLoadHandle = 1;
        const int InitialHandle = 2;

        static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        static readonly List<int> s_Loaded = new List<int>();
        static readonly List<string> s_BuildScenes = new List<string>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle;
        static int s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        internal static int ActiveHandle { get { return s_Active; } }

        internal static SceneData Data(int handle)
        {
            SceneData d;
            return s_Scenes.TryGetValue(handle, out d) ? d : null;
        }

        internal static Scene SceneFromHandle(int handle) { return new Scene(handle); }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Loaded.Clear();
            s_BuildScenes.Clear();
            s_Builders.Clear();
            s_Pending.Clear();
            s_Scenes[DontDestroyOnLoadHandle] = new SceneData { Name = "DontDestroyOnLoad", BuildIndex = -1, IsLoaded = true };
            s_Scenes[InitialHandle] = new SceneData { Name = "", BuildIndex = -1, IsLoaded = true };
            s_Loaded.Add(InitialHandle);
            s_Active = InitialHandle;
            s_NextHandle = InitialHandle + 1;
        }

        internal static void Register(string name, Action build)
        {
            if (!s_BuildScenes.Contains(name)) s_BuildScenes.Add(name);
            s_Builders[name] = build;
        }

        public static int sceneCount { get { return s_Loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return s_BuildScenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.m_Handle == DontDestroyOnLoadHandle) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Handle;
            var h = activeSceneChanged;
            if (h != null && old != scene) h(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) { return new Scene(s_Loaded[index]); }

        public static Scene GetSceneByName(string name)
        {
            foreach (var h in s_Loaded) if (s_Scenes[h].Name == name) return new Scene(h);
            return new Scene(0);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var h in s_Loaded) if (s_Scenes[h].BuildIndex == buildIndex) return new Scene(h);
            return new Scene(0);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadSceneAsync(sceneBuildIndex, mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_BuildScenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return LoadSceneAsync(s_BuildScenes[sceneBuildIndex], mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string name = FindBuildName(sceneName);
            if (name == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            op.progress = 0f;
            s_Pending.Add(new PendingLoad { Name = name, Mode = mode, Operation = op });
            return op;
        }

        static string FindBuildName(string sceneName)
        {
            if (sceneName == null) return null;
            foreach (var n in s_BuildScenes)
                if (n == sceneName || n.EndsWith("/" + sceneName)) return n;
            foreach (var n in s_BuildScenes)
                if (string.Equals(n, sceneName, StringComparison.OrdinalIgnoreCase)) return n;
            return null;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        /// <summary>
        /// This unload happens at once and the returned operation is already done, unlike Unity,
        /// where unloading runs asynchronously.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            // The last loaded scene can be unloaded here, and then the active handle falls back to
            // the initial scene even though that scene is no longer loaded, unlike Unity, which
            // refuses to unload the only loaded scene.
            Unload(scene.m_Handle);
            var op = new AsyncOperation();
            op.MarkDone();
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.isLoaded || go.transform.parent != null) return;
            Engine.SetSceneRecursive(go.transform, scene.m_Handle);
        }

        static void Unload(int handle)
        {
            foreach (var r in Engine.s_Roots.ToArray())
                if (r.gameObject.m_SceneHandle == handle) Engine.DestroyNow(r.gameObject);
            s_Scenes[handle].IsLoaded = false;
            s_Loaded.Remove(handle);
            if (s_Active == handle) s_Active = s_Loaded.Count > 0 ? s_Loaded[s_Loaded.Count - 1] : InitialHandle;
            var h = sceneUnloaded;
            if (h != null) h(new Scene(handle));
        }

        /// Called by EngineLoop at the start of a frame: carries out the loads requested since the last frame.
        internal static void ProcessPendingLoads()
        {
            if (s_Pending.Count == 0) return;
            var batch = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var p in batch)
            {
                if (!p.Operation.allowSceneActivation)
                {
                    p.Operation.progress = 0.9f;
                    s_Pending.Add(p);
                    continue;
                }
                if (p.Mode == LoadSceneMode.Single)
                {
                    foreach (var h in s_Loaded.ToArray()) Unload(h);
                    Time.s_LevelLoadTime = Time.time;
                }
                int handle = s_NextHandle++;
                s_Scenes[handle] = new SceneData { Name = p.Name, BuildIndex = s_BuildScenes.IndexOf(p.Name), IsLoaded = true };
                s_Loaded.Add(handle);
                var old = GetActiveScene();
                // The new scene becomes the active one even for an Additive load, unlike Unity,
                // which keeps the current active scene on an additive load, so activeSceneChanged
                // also fires here for additive loads where Unity would not.
                s_Active = handle;
                Action build;
                if (s_Builders.TryGetValue(p.Name, out build) && build != null)
                {
                    try { build(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                p.Operation.MarkDone();
                try
                {
                    var loaded = sceneLoaded;
                    if (loaded != null) loaded(new Scene(handle), p.Mode);
                    var changed = activeSceneChanged;
                    if (changed != null) changed(old, new Scene(handle));
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
