// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk, HelpshiftUser): no support screen opens; the calls are kept so a run can see them.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftUser
    {
        public string Identifier { get; private set; }
        public string Email { get; private set; }

        private HelpshiftUser(string identifier, string email)
        {
            Identifier = identifier;
            Email = email;
        }

        public class Builder
        {
            private readonly string identifier;
            private readonly string email;

            public Builder(string identifier, string email)
            {
                this.identifier = identifier;
                this.email = email;
            }

            public HelpshiftUser build() { return new HelpshiftUser(identifier, email); }
        }
    }

    public class HelpshiftSdk
    {
        private static readonly HelpshiftSdk instance = new HelpshiftSdk();

        public static HelpshiftSdk getInstance() { return instance; }

        public bool IsInstalled { get; private set; }
        public HelpshiftUser LoggedInUser { get; private set; }
        /// <summary>"faq" / "conversation" with the config map each screen was asked for.</summary>
        public readonly List<KeyValuePair<string, Dictionary<string, object>>> RequestedScreens = new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>
        /// The key, domain and app id are ignored and only IsInstalled is set; the Helpshift SDK
        /// uses them to set up its connection.
        /// </summary>
        public void install(string apiKey, string domainName, string appId) { IsInstalled = true; }
        public void login(HelpshiftUser user) { LoggedInUser = user; }
        public void showFAQs(Dictionary<string, object> configMap) { RequestedScreens.Add(new KeyValuePair<string, Dictionary<string, object>>("faq", configMap)); }
        public void showConversation(Dictionary<string, object> configMap) { RequestedScreens.Add(new KeyValuePair<string, Dictionary<string, object>>("conversation", configMap)); }
        public void onApplicationQuit() { }
    }
}
