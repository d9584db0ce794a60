using UnityEngine;

/// <summary>
/// Android AlertDialog. Without Android no dialog can be shown: the alert is only logged, and as
/// nobody can press a button it stays open, so no button callback comes.
/// </summary>
public class NativeAlertAndroid : INativeAlert
{
    public void ShowAlert(string message, string positiveButtonText, string negativeButtonText,
        NativeAlertCallbackButtonClicked onButtonClicked, bool highlightNegativeButton)
    {
        Debug.LogWarningFormat("NativeAlertAndroid, no native dialog here: \"{0}\" [{1}] [{2}]",
            message, positiveButtonText, negativeButtonText);
    }
}
