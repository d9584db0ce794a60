using UnityEngine;

namespace Plugins
{
    /// <summary>
    /// Screen size in UIKit points. Without iOS one point is one pixel, so it is the Unity screen
    /// size (at least 1, as callers divide by it).
    /// </summary>
    public static class IOSUIScreen
    {
        public static int GetWidth()
        {
            return Mathf.Max(1, Screen.width);
        }

        public static int GetHeight()
        {
            return Mathf.Max(1, Screen.height);
        }
    }
}
