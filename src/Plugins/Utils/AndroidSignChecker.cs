using UnityEngine;

namespace Plugins.Utils
{
    /// <summary>
    /// Checks that the installed Android package is signed with the release key. The check needs
    /// the Android package manager; without it the signature is unknown and is never reported as
    /// valid.
    /// </summary>
    public static class AndroidSignChecker
    {
        public static bool CheckPackageSign()
        {
            if (Application.platform != RuntimePlatform.Android || Application.isEditor)
            {
                Debug.Log("AndroidSignChecker: no Android package, signature unknown");
                return false;
            }

            // No package manager can be asked here either, so the signature stays unverified.
            return false;
        }
    }
}
