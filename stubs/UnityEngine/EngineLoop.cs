// Stand-in for the Unity engine's player loop: the host and the tests drive frames, scenes and settings through this class.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static string s_PersistentDataPath;
        static string s_ResourcesRoot;
        static string s_StreamingAssetsPath;
        static bool s_InFrame;
        static int s_MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        /// True on the thread that runs the frames (the thread that called Frame last, or loaded the engine).
        public static bool IsMainThread { get { return System.Threading.Thread.CurrentThread.ManagedThreadId == s_MainThreadId; } }

        /// Queues work from any thread to run on the frame loop's thread, after Update in the next frame.
        public static void Post(Action action)
        {
            if (action != null) s_Posted.Enqueue(action);
        }

        static void RunPosted()
        {
            Action a;
            int n = s_Posted.Count;
            while (n-- > 0 && s_Posted.TryDequeue(out a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// Raised once per frame after all Update calls (and the coroutines resumed after them), before LateUpdate.
        public static event Action OnFrameUpdate;

        // ---- settings ----

        /// Application.persistentDataPath. Default: env GAME_DATA_DIR, else ./savedata (made absolute).
        public static string PersistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    s_PersistentDataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? "savedata" : env);
                }
                return s_PersistentDataPath;
            }
            set
            {
                s_PersistentDataPath = value == null ? null : Path.GetFullPath(value);
                PlayerPrefs.Unload();
            }
        }

        /// The folder Resources.Load reads. Default: env GAME_RESOURCES_DIR, else the nearest Resources/ folder
        /// found walking up from the current directory or the program's folder.
        public static string ResourcesRoot
        {
            get
            {
                if (s_ResourcesRoot == null)
                {
                    var env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                    s_ResourcesRoot = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : FindUp("Resources");
                }
                return s_ResourcesRoot;
            }
            set
            {
                s_ResourcesRoot = value == null ? null : Path.GetFullPath(value);
                Resources.ClearCache();
            }
        }

        /// Application.streamingAssetsPath. Default: env GAME_STREAMING_DIR, else the nearest StreamingAssets/ folder found walking up.
        public static string StreamingAssetsPath
        {
            get
            {
                if (s_StreamingAssetsPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("GAME_STREAMING_DIR");
                    s_StreamingAssetsPath = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : FindUp("StreamingAssets");
                }
                return s_StreamingAssetsPath;
            }
            set { s_StreamingAssetsPath = value == null ? null : Path.GetFullPath(value); }
        }

        public static string ApplicationVersion { get; set; } = "1.0.0";
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android; // the game is an Android build
        public static bool IsEditor { get; set; }
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;
        public static string Identifier { get; set; } = "com.standin.game";

        /// Whether Debug.Log* writes to the console (the log events are raised either way).
        public static bool LogToConsole { get; set; } = true;

        /// The addresses passed to Application.OpenURL (nothing is opened).
        public static readonly List<string> OpenedUrls = new List<string>();

        /// Set by Application.Quit; the frame that sees it ends with Quit().
        public static bool QuitRequested { get; internal set; }
        public static bool HasQuit { get; private set; }

        static string FindUp(string folder)
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppDomain.CurrentDomain.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, folder);
                    if (Directory.Exists(candidate)) return candidate;
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), folder);
        }

        // ---- scenes ----

        /// Says what a scene holds: SceneManager.LoadScene(name) unloads the current scene's objects (single mode)
        /// and calls build at the start of the next frame, with the new scene active.
        public static void RegisterScene(string name, Action build)
        {
            SceneManager.Register(name, build);
        }

        /// The active objects in the order the engine draws them: the roots in order (a root canvas with a higher
        /// sorting order later), each object before its children, children in sibling order.
        public static List<GameObject> DrawOrder()
        {
            var roots = new List<Transform>();
            foreach (var r in Engine.s_Roots)
                if (!r.m_Destroyed && r.gameObject.activeInHierarchy) roots.Add(r);
            Func<Transform, int> order = t => { var c = t.GetComponent<Canvas>(); return c != null ? c.sortingOrder : 0; };
            var sorted = new List<Transform>();
            foreach (var r in roots)
            {
                int i = sorted.Count;
                while (i > 0 && order(sorted[i - 1]) > order(r)) i--;
                sorted.Insert(i, r);
            }
            var list = new List<GameObject>();
            foreach (var r in sorted) AddDrawn(r, list);
            return list;
        }

        static void AddDrawn(Transform t, List<GameObject> list)
        {
            if (t.m_Destroyed || !t.gameObject.activeSelf) return;
            list.Add(t.gameObject);
            foreach (var c in t.m_Children.ToArray()) AddDrawn(c, list);
        }

        // ---- frames ----

        /// Runs one frame: time, scene loads, Start, FixedUpdate steps, Update, coroutines and Invoke,
        /// OnFrameUpdate, LateUpdate, destroys, end-of-frame coroutines.
        public static void Frame(float deltaSeconds)
        {
            if (s_InFrame) throw new InvalidOperationException("EngineLoop.Frame is not reentrant.");
            s_InFrame = true;
            s_MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            try
            {
                Time.Advance(deltaSeconds < 0f ? 0f : deltaSeconds);
                Engine.ProcessDestroys();
                SceneManager.ProcessPendingLoads();
                Engine.RunStarts();

                int steps = 0;
                while (steps++ < 1000 && Time.NextFixedStep())
                {
                    Time.s_InFixedStep = true;
                    try
                    {
                        Engine.RunUpdate("FixedUpdate");
                        TriggerContacts.Step();
                        Coroutines.RunFixedPhase();
                    }
                    finally { Time.s_InFixedStep = false; }
                }

                Engine.RunStarts();
                Engine.RunUpdate("Update");
                Invoker.Run();
                RunPosted();
                Coroutines.RunUpdatePhase();
                Animator.SendClipEvents();
                var h = OnFrameUpdate;
                if (h != null)
                {
                    try { h(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                Engine.RunUpdate("LateUpdate");
                Engine.ProcessDestroys();
                Coroutines.RunEndOfFramePhase();
                Engine.ProcessDestroys();
            }
            finally { s_InFrame = false; Input.EndFrame(); }
            if (QuitRequested && !HasQuit) Quit();
        }

        /// Runs count frames of deltaSeconds each.
        public static void Frames(int count, float deltaSeconds)
        {
            for (int i = 0; i < count; i++) Frame(deltaSeconds);
        }

        /// Sends OnApplicationQuit to every behaviour, raises Application.quitting and saves PlayerPrefs.
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit", null);
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        /// Sends OnApplicationPause(paused) to every behaviour; PlayerPrefs are saved when pausing.
        public static void Pause(bool paused)
        {
            Engine.Broadcast("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }

        /// Sends OnApplicationFocus(focused) to every behaviour.
        public static void Focus(bool focused)
        {
            Application.s_IsFocused = focused;
            Engine.Broadcast("OnApplicationFocus", focused);
        }

        /// For tests: destroys every object, stops coroutines and invokes, clears time, scenes and the
        /// in-memory PlayerPrefs (they are read again from the file on next use). Settings are kept.
        public static void Reset()
        {
            Engine.Reset();
            TriggerContacts.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Unload();
            Resources.ClearCache();
            OpenedUrls.Clear();
            QuitRequested = false;
            HasQuit = false;
            Application.s_IsFocused = true;
        }
    }
}
