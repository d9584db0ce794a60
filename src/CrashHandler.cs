/*
 * Records a crash and reports it on the next launch. Init hooks AppDomain unhandled exceptions and
 * Unity log messages of type Exception; HandleException writes the first such message to a file in
 * the persistent data folder, logs it and, outside the editor, shows an alert whose button quits
 * the game. On the next launch OnSplashSceneLoaded reads that file and, outside the editor and App
 * Store builds, asks the player to continue or exit before calling onSuccess.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

public class CrashHandler {
    private const string ExceptionFilename = "LastLaunchException.txt";

    private static CrashHandler instance = new CrashHandler();

    private bool isInited;
    private bool disposed;
    private string persistentDataPath;
    private string exceptionFilePath;
    private bool isEditor;

    public static CrashHandler Instance {
        get { return instance; }
    }

    /// <summary>
    /// Reads the Unity paths once at creation, on whichever thread first touches the class.
    /// </summary>
    private CrashHandler() {
        persistentDataPath = UnityEngine.Application.persistentDataPath;
        isEditor = UnityEngine.Application.isEditor;
    }

    private string ExceptionFilePath {
        get { return exceptionFilePath ?? (exceptionFilePath = Path.Combine(persistentDataPath, ExceptionFilename)); }
    }

    public void Init() {
        if (isInited) {
            return;
        }

        isInited = true;

        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        UnityEngine.Application.logMessageReceived += OnHandleLogCallback;
    }

    /// <summary>
    /// Unhooks only after Init, and only once.
    /// </summary>
    public void Dispose() {
        if (!isInited) {
            return;
        }

        if (disposed) {
            return;
        }

        disposed = true;

        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        UnityEngine.Application.logMessageReceived -= OnHandleLogCallback;
    }

    public void OnSplashSceneLoaded(Action onSuccess) {
        // App Store builds and launches without a saved crash continue at once; App Store builds
        // leave any existing file in place.
        if (Game.IsAppStore || !File.Exists(ExceptionFilePath)) {
            onSuccess();
            return;
        }

        UnityEngine.Debug.Log("Found last launch exception file " + ExceptionFilePath);
        string msg = File.ReadAllText(ExceptionFilePath);

        string fullMsg = "Last launch exception: " + msg;
        if (isEditor) {
            UnityEngine.Debug.Log(fullMsg);
            File.Delete(ExceptionFilePath);
            onSuccess.Invoke();
            return;
        }

        MainThreadQueue.Init();

        // Continue deletes the file so the report is shown once; Exit quits and keeps it, so the
        // alert appears again on the next launch.
        NativeAlertCallback callback = button => {
            if (button == NativeAlertButton.Yes) {
                File.Delete(ExceptionFilePath);
                onSuccess.Invoke();
            }
            else {
                Game.Quit();
            }
        };

        NativeAlert.Instance.Show(fullMsg, callback, "Continue", "Exit", false);
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
        string message = e.ExceptionObject == null ? "unknown exception" : e.ExceptionObject.ToString();

        if (Utils.Platform.IsWSA) {
            // On WSA this one message is ignored and does not count as a crash.
            if (message.Contains("AppDomain.cpp(189) : Unsupported internal call for IL2CPP:AppDomain::InternalIsFinalizingForUnload")) {
                return;
            }
        }

        HandleException(message);
    }

    private void OnHandleLogCallback(string logString, string stackTrace, UnityEngine.LogType type) {
        if (type == UnityEngine.LogType.Exception) {
            HandleException(type + " " + logString + Environment.NewLine + stackTrace);
        }
    }

    private void HandleException(string message) {
        // do no catch exceptions multiple times
        if (Game.Instance.IsCrashed) {
            return;
        }

        // Setting the flag first makes later exceptions return early, so only the first one is
        // written and alerted.
        Game.Instance.IsCrashed = true;

        // FileMode.Create replaces any earlier report.
        using (var fs = new FileStream(ExceptionFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
            using (var sw = new StreamWriter(fs)) {
                sw.Write(message);
            }
        }

        string iosMsg = "GAME CRASHED:" + Environment.NewLine + message;
        Plugins.IOSLogger.Log(iosMsg);
        if (!isEditor) {
            NativeAlert.Instance.Show(iosMsg, (button) => { Game.Quit(); }, "Exit", null, false);
        }
    }
}
