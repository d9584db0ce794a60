using System;

namespace Plugins
{
    /// <summary>
    /// Receives the iOS app delegate callbacks and raises them on the main thread through the
    /// dispatcher given at creation. Without iOS no such callback arrives, and the screen has no
    /// safe-area insets.
    /// </summary>
    public class IOSMyAppController : IDisposable
    {
        private Action<Action> invokeOnMainThread;

        public IOSMyAppController(Action<Action> invokeOnMainThread)
        {
            this.invokeOnMainThread = invokeOnMainThread;
        }

        public event Action ApplicationWillTerminate = () => { };
        public event Action ApplicationDidEnterBackground = () => { };
        public event Action ApplicationDidBecomeActive = () => { };
        public event Action UserNotificationSettingsChanged = () => { };

        /// <summary>
        /// Inset of the safe area from the given screen edge, in points.
        /// </summary>
        public int GetSafeAreaInset(ScreenUtils.Edge edge)
        {
            return 0;
        }

        public void Dispose()
        {
            invokeOnMainThread = null;
        }
    }
}
