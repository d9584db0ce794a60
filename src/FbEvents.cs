/*
 * Forwards app events to the Facebook SDK, but holds them back until both the SDK has initialized
 * and the config has loaded. Each of the two handlers unsubscribes itself, sets its own flag and
 * calls OnFullInit. OnFullInit runs the queued actions in order once both flags are set, then
 * drops the queue. Once the SDK is ready, the class also reports app activation on mobile: once at
 * that moment and again on each resume.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

public class FbEvents : FbComponent
{
    public FbEvents()
    {
    }

    public override void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        FacebookManager.FbLogin.InitCompleted += OnFbInitCompleted;
    }

    private void OnFbInitCompleted()
    {
        FacebookManager.FbLogin.InitCompleted -= OnFbInitCompleted;
        // The flag guard stops a second notification from subscribing to resume a second time.
        if (!isFbInitComplete)
        {
            isFbInitComplete = true;
            Game.Instance.ApplicationResumed += OnApplicationResumed;
            ActivateApp();
            OnFullInit();
        }
    }

    private void OnConfigLoaded()
    {
        ConfigAndDateLoader.Instance.Loaded -= OnConfigLoaded;
        if (!isConfigLoaded)
        {
            isConfigLoaded = true;
            OnFullInit();
        }
    }

    private void OnApplicationResumed()
    {
        ActivateApp();
    }

    private void OnFullInit()
    {
        if (!isFullInitComplete)
        {
            if (isFbInitComplete && isConfigLoaded)
            {
                isFullInitComplete = true;
                foreach (var action in queuedActions)
                {
                    action();
                }
                // The queue is set to null after it is flushed. From then on ExecuteWhenInited
                // runs actions directly and never reaches its Add call.
                queuedActions = null;
            }
        }
    }

    void OnHideUnity(bool isUnityShown)
    {
    }

    private void ExecuteWhenInited(System.Action action)
    {
        if (isFullInitComplete)
        {
            action();
        }
        else
        {
            queuedActions.Add(action);
        }
    }

    private void ActivateApp()
    {
        if (!Application.isMobilePlatform)
        {
            return;
        }

        if (!isFbInitComplete)
        {
            return;
        }

        Debug.Log("FbEvents.ActivateApp");
        FB.ActivateApp();
    }

    public void LogEvent(string name, Dictionary<string, object> parameters)
    {
        ExecuteWhenInited(delegate
        {
            FB.LogAppEvent(name, parameters: parameters);
        });
    }

    private bool isConfigLoaded;
    private bool isFbInitComplete;
    private bool isFullInitComplete;
    private List<System.Action> queuedActions = new List<System.Action>();
}
