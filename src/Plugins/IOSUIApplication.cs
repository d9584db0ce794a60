using UnityEngine;

namespace Plugins
{
    /// <summary>
    /// Bridge to UIApplication: URL opening, local notifications and the icon badge. Without iOS
    /// there is no other app to open and no scheduled iOS notification.
    /// </summary>
    public class IOSUIApplication
    {
        private static IOSUIApplication instance = new IOSUIApplication();

        private int applicationIconBadgeNumber;

        public static IOSUIApplication Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Only iOS can tell whether an app answers the URL scheme, so elsewhere it is false.
        /// </summary>
        public bool CanOpenUrl(string url)
        {
            return false;
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        public void PrintLocalNotifications()
        {
            Debug.Log("IOSUIApplication.PrintLocalNotifications: " + GetActiveLocalNotificationsUserInfoValues(null));
        }

        public void CancelAllLocalNotifications()
        {
            Debug.Log("IOSUIApplication.CancelAllLocalNotifications");
        }

        public void SetApplicationIconBadgeNumber(int number)
        {
            applicationIconBadgeNumber = number;
            Debug.Log("IOSUIApplication.SetApplicationIconBadgeNumber " + applicationIconBadgeNumber);
        }

        /// <summary>
        /// JSON array of the userInfo values under key of the scheduled notifications; none here.
        /// </summary>
        public string GetActiveLocalNotificationsUserInfoValues(string key)
        {
            return "[]";
        }
    }
}
