using UnityEngine;

/// <summary>
/// The device the game runs on.
/// </summary>
public static class TargetDevice
{
    public struct ScreenResolution
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Current screen size in pixels.
    /// </summary>
    public static ScreenResolution Resolution
    {
        get { return new ScreenResolution { width = Screen.width, height = Screen.height }; }
    }
}
