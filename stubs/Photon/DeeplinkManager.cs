// Stand-in for the deeplink utility script under Photon's ExitGames.UtilityScripts namespace (DeeplinkManager): no deeplink ever arrives, so processing one on screen load ends at once.
using System.Collections;

namespace ExitGames.UtilityScripts
{
    public class DeeplinkManager
    {
        private static readonly DeeplinkManager instance = new DeeplinkManager();
        public static DeeplinkManager Instance { get { return instance; } }

        /// <summary>The deeplink the app was opened with; none here.</summary>
        public string PendingDeeplink { get; private set; }

        public IEnumerator CoProcessDeeplinkOnScreenLoaded()
        {
            PendingDeeplink = null;
            yield break;
        }
    }
}
