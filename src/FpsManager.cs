/*
 * Sets Unity's target frame rate from a list of named requests, where the most recently pushed
 * request wins, and drops to a low background rate while the app is paused. Init must run first:
 * it hooks the game's pause and resume events and pushes a 30 fps base request. On resume, the
 * requested rate comes back one frame later through a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class FpsManager
{
    public enum BackgroundState
    {
        InBackground,
        GoingToForeground,
        InForeground
    }

    private static FpsManager instance = new FpsManager();

    private int backgroundFPS;
    private int highFPS;

    private List<FpsRequest> requests = new List<FpsRequest>();

    private Game game;

    Coroutine coSetNormalFPS;
    private BackgroundState backgroundState = BackgroundState.InForeground;

    private FpsManager() { }

    public static FpsManager Instance
    {
        get { return instance; }
    }

    public int HighFPS { get { return highFPS; } }

    public void Init(Game game)
    {
        // In the editor, -1 lets Unity use the platform's default rate; on devices the high rate
        // is 60.
        highFPS = Application.isEditor ? -1 : 60;
        backgroundFPS = Application.isEditor ? 20 : 5;

        this.game = game;

        game.ApplicationPaused += OnApplicationPaused;
        game.ApplicationResumed += OnApplicationResumed;

        PushFps(GetType().Name, 30);
    }

    void OnApplicationPaused()
    {
        // Stops a pending resume coroutine so it cannot restore the foreground rate after the app
        // has gone back to the background.
        if (coSetNormalFPS != null)
        {
            game.StopCoroutine(coSetNormalFPS);
            coSetNormalFPS = null;
        }
        backgroundState = BackgroundState.InBackground;
        UpdateFps();
    }

    void OnApplicationResumed()
    {
        coSetNormalFPS = game.StartCoroutine(CoSetForegroundFPS());
    }

    IEnumerator CoSetForegroundFPS()
    {
        backgroundState = BackgroundState.GoingToForeground;
        // Waits one frame at the background rate before the requested rate is applied.
        yield return null;
        backgroundState = BackgroundState.InForeground;
        UpdateFps();
        coSetNormalFPS = null;
    }

    public void PushHighFps(string sender)
    {
        PushFps(sender, highFPS);
    }

    public void PushFps(string sender, int fps)
    {
        // A sender already in the list is ignored, even with a different fps, so it must pop first
        // to change its rate.
        if (requests.FindIndex(r => r.Sender.Equals(sender)) != -1)
        {
            return;
        }

        requests.Add(new FpsRequest(sender, fps));
        UpdateFps();
    }

    public void PopFps(string sender)
    {
        requests.RemoveAll(r => r.Sender.Equals(sender));
        UpdateFps();
    }

    private string RequestsToString()
    {
        return string.Join(" ", requests.Select(r => r.ToString()).ToArray());
    }

    private void UpdateFps()
    {
        switch (backgroundState)
        {
            case BackgroundState.GoingToForeground:
            case BackgroundState.InBackground:
                Application.targetFrameRate = backgroundFPS;
                break;
            case BackgroundState.InForeground:
                // Only the newest request counts, so a later push of 30 overrides an earlier
                // high-fps request until that later one is popped.
                Application.targetFrameRate = requests[requests.Count - 1].Fps;
                break;
        }
    }

    public void DebugOverrideHighFPS(int fps)
    {
        highFPS = fps;
    }

    private struct FpsRequest
    {
        public string Sender;
        public int Fps;

        public FpsRequest(string sender, int fps)
        {
            Sender = sender;
            Fps = fps;
        }

        public override string ToString()
        {
            return Sender + "@" + Fps;
        }
    }
}
