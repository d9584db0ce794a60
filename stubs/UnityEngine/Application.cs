// Stand-in for the Unity engine (UnityEngine.Application): paths, version, platform and log events; settings come from EngineLoop.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        internal static bool s_IsFocused = true;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static event LowMemoryCallback lowMemory;

        public static string persistentDataPath
        {
            get
            {
                var p = EngineLoop.PersistentDataPath;
                try { Directory.CreateDirectory(p); } catch (IOException) { }
                return p;
            }
        }

        public static string streamingAssetsPath { get { return EngineLoop.StreamingAssetsPath; } }
        public static string dataPath { get { return Path.GetDirectoryName(EngineLoop.ResourcesRoot.TrimEnd('/', '\\')); } }
        public static string temporaryCachePath
        {
            get
            {
                var p = Path.Combine(Path.GetTempPath(), "game-standin-cache");
                try { Directory.CreateDirectory(p); } catch (IOException) { }
                return p;
            }
        }

        public static string version { get { return EngineLoop.ApplicationVersion; } }
        /// <summary>
        /// Always this fixed string, unlike Unity, which reports the version of the engine that is
        /// running.
        /// </summary>
        public static string unityVersion { get { return "2019.4.0f1"; } }
        public static string identifier { get { return EngineLoop.Identifier; } }
        public static string bundleIdentifier { get { return EngineLoop.Identifier; } }
        /// <summary>
        /// Fixed value, unlike Unity, which returns the product name set in the Player Settings;
        /// companyName below is likewise fixed.
        /// </summary>
        public static string productName { get { return "Game"; } }
        public static string companyName { get { return "Stand-in"; } }
        public static string installerName { get { return ""; } }
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }

        public static RuntimePlatform platform { get { return EngineLoop.Platform; } }
        public static bool isEditor { get { return EngineLoop.IsEditor; } }
        /// <summary>
        /// Always true, unlike Unity, where this is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return s_IsFocused; } }
        /// <summary>
        /// Always true, unlike Unity, where it is true only when the player was started in batch
        /// mode.
        /// </summary>
        public static bool isBatchMode { get { return true; } }

        public static bool isMobilePlatform
        {
            get
            {
                var p = EngineLoop.Platform;
                return p == RuntimePlatform.Android || p == RuntimePlatform.IPhonePlayer
                    || p == RuntimePlatform.WSAPlayerARM;
            }
        }

        public static bool isConsolePlatform
        {
            get
            {
                var p = EngineLoop.Platform;
                return p == RuntimePlatform.PS4 || p == RuntimePlatform.XboxOne || p == RuntimePlatform.Switch;
            }
        }

        public static NetworkReachability internetReachability { get { return EngineLoop.InternetReachability; } }
        public static SystemLanguage systemLanguage { get { return EngineLoop.SystemLanguage; } }

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// Records the address in EngineLoop.OpenedUrls; opens nothing.
        public static void OpenURL(string url)
        {
            EngineLoop.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL " + url);
        }

        /// Asks the frame loop to stop: the current frame ends with EngineLoop.Quit().
        public static void Quit() { EngineLoop.QuitRequested = true; }
        /// <summary>
        /// The exit code is ignored, unlike Unity, where the player exits with that code.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }

        internal static void RaiseQuitting()
        {
            var h = quitting;
            if (h == null) return;
            try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// logMessageReceivedThreaded on the calling thread; logMessageReceived on the frame loop's thread.
        [ThreadStatic] static bool s_InLogHandler;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_InLogHandler) return;
            s_InLogHandler = true;
            try { RaiseLogCore(condition, stackTrace, type); }
            finally { s_InLogHandler = false; }
        }

        static void RaiseLogCore(string condition, string stackTrace, LogType type)
        {
            var threaded = logMessageReceivedThreaded;
            if (threaded != null) SafeLog(threaded, condition, stackTrace, type);
            if (logMessageReceived == null) return;
            if (EngineLoop.IsMainThread) SafeLog(logMessageReceived, condition, stackTrace, type);
            else EngineLoop.Post(() => SafeLog(logMessageReceived, condition, stackTrace, type));
        }

        static void SafeLog(LogCallback handler, string condition, string stackTrace, LogType type)
        {
            if (handler == null) return;
            bool was = s_InLogHandler;
            s_InLogHandler = true;
            try { handler(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
            finally { s_InLogHandler = was; }
        }

        internal static bool HasLogHandlers { get { return logMessageReceived != null || logMessageReceivedThreaded != null; } }

        /// <summary>
        /// Always true, unlike Unity, which returns false for a level that is not in the build.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) { return true; }
    }
}
