using UnityEngine;

namespace Plugins
{
    /// <summary>
    /// Log line that on iOS also reaches the device console; elsewhere it is a plain Unity log.
    /// </summary>
    public static class IOSLogger
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}
