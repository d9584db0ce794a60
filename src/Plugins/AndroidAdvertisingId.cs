using System;
using UnityEngine;

namespace Plugins
{
    /// <summary>
    /// Reads the Google advertising id, which Android hands over asynchronously. Without Android
    /// and Google Play services there is no id: the callback gets an empty string.
    /// </summary>
    public static class AndroidAdvertisingId
    {
        private static bool isInitialized;

        public static void Init()
        {
            if (isInitialized)
                return;

            isInitialized = true;
            Debug.Log("AndroidAdvertisingId.Init");
        }

        public static void RequestId(Action<string> onReceived)
        {
            onReceived(string.Empty);
        }
    }
}
