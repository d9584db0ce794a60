/*
 * Shows one native alert at a time through an Android-backed interface and queues later requests
 * until the current one is answered. Show either displays at once or appends to a pending list.
 * The native layer reports the pressed button to a static callback, which moves to the main
 * thread. The current alert's callback then gets OK or Cancel, the current alert is cleared, and
 * the oldest pending request goes back through Show.
 */
using AOT;
using System.Collections.Generic;
using UnityEngine;

public class NativeAlert
{
    private class AlertInfo
    {
        public string Message { get; set; }
        public string PositiveButtonText { get; set; }
        public string NegativeButtonText { get; set; }

        public bool HighlightNegativeButton { get; set; }

        public NativeAlertCallback Callback { get; set; }
    }

    private static NativeAlert instance = new NativeAlert();

    INativeAlert native;
    List<AlertInfo> pendingAlerts = new List<AlertInfo>();
    AlertInfo currentAlertInfo = null;

    private NativeAlert()
    {
        native = new NativeAlertAndroid();
    }

    public static NativeAlert Instance
    {
        get { return instance; }
    }

    public void Show(string message, NativeAlertCallback callback = null, string positiveButtonText = null,
        string negativeButtonText = null, bool highlightNegativeButton = false)
    {
        AlertInfo info = new AlertInfo();
        info.Message = message;
        info.PositiveButtonText = positiveButtonText;
        info.NegativeButtonText = negativeButtonText;
        info.HighlightNegativeButton = highlightNegativeButton;
        info.Callback = callback;

        if (null != currentAlertInfo)
        {
            pendingAlerts.Add(info);
        }
        else
        {
            DoShow(info);
        }
    }

    /// <summary>
    /// Static entry point handed to the native layer; it queues the click onto the main thread
    /// before any instance state is read.
    /// </summary>
    [MonoPInvokeCallback(typeof(NativeAlertCallbackButtonClicked))]
    static void StaticOnButtonClicked(int buttonIndex)
    {
        MainThreadQueue.Instance.BeginInvokeOnMainThread(() => instance.OnButtonClicked(buttonIndex));
    }

    void DoShow(AlertInfo info)
    {
        const string defaultPositiveButtonText = "gui.btn.ok";
        string positiveButtonText = info.PositiveButtonText;
        // A null or empty positive label falls back to the localized text for the default OK key.
        if (string.IsNullOrEmpty(positiveButtonText))
        {
            positiveButtonText = LocalizationManager.Instance.Get(defaultPositiveButtonText);
        }

        Debug.Log(string.Format("NativeAlert.Show {0} | {1} | {2}",
            info.Message, positiveButtonText, info.NegativeButtonText));

        // Marked current before the native call, so any Show arriving meanwhile goes to the
        // pending list.
        currentAlertInfo = info;
        if (native != null)
        {
            native.ShowAlert(info.Message, positiveButtonText, info.NegativeButtonText, StaticOnButtonClicked, 
                    info.HighlightNegativeButton);
        }
    }

    void OnButtonClicked(int buttonIndex)
    {
        if (null == currentAlertInfo)
        {
            return;
        }

        // Index 0 is the positive button; every other index is reported as Cancel.
        if (buttonIndex == 0)
        {
            Debug.Log("NativeAlert, ok clicked");
            if (null != currentAlertInfo.Callback)
            {
                currentAlertInfo.Callback(NativeAlertButton.OK);
            }
        }
        else
        {
            Debug.Log("NativeAlert, cancel clicked");
            if (null != currentAlertInfo.Callback)
            {
                currentAlertInfo.Callback(NativeAlertButton.Cancel);
            }
        }

        // Cleared before dequeuing so the Show below takes the immediate path instead of queuing
        // again.
        currentAlertInfo = null;

        if (pendingAlerts.Count > 0)
        {
            AlertInfo info = pendingAlerts[0];
            pendingAlerts.RemoveAt(0);

            Show(info.Message, info.Callback, info.PositiveButtonText, info.NegativeButtonText, info.HighlightNegativeButton);
        }
    }
}
