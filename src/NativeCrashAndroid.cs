using UnityEngine;

/// <summary>
/// Crashes the Android native side. Without Android there is no native side to crash, so the
/// request is only logged.
/// </summary>
public class NativeCrashAndroid : INativeCrash
{
    public void Crash()
    {
        Debug.LogWarning("NativeCrashAndroid, no native side to crash here");
    }
}
