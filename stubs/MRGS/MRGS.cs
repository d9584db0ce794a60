// Stand-in for the MRGS (My.com) SDK (MRGService, MRGSUsers, MRGSBank): analytics and users are kept locally; the bank pays nothing and only records what it was sent.
using System.Collections.Generic;

namespace MRGS
{
    public interface IMRGSServerDataDelegate
    {
        void loadServerDataDidFinished(string jsonString);
    }

    public class MRGService
    {
        private static readonly MRGService instance = new MRGService();
        public static MRGService getInstance() { return instance; }

        public bool IsInitialized { get; private set; }
        public bool IsStarted { get; private set; }

        /// <summary>No server here, so the delegate is never called back.</summary>
        public void init(IMRGSServerDataDelegate serverDataDelegate, string appId, string appSecret) { IsInitialized = true; IsStarted = true; }
        public void onStart() { IsStarted = true; }
        public void onStop() { IsStarted = false; }
    }

    public class MRGSUsers
    {
        public class MRGSUser
        {
            public MRGSUser(string userId) { UserId = userId; }
            public string UserId { get; private set; }
        }

        private static readonly MRGSUsers instance = new MRGSUsers();
        public static MRGSUsers getInstance() { return instance; }

        private readonly List<MRGSUser> users = new List<MRGSUser>();
        public string AuthorizedUserId { get; private set; }

        public List<MRGSUser> getAllUsers() { return new List<MRGSUser>(users); }

        public void registerUserWithId(string userId)
        {
            if (!users.Exists(u => u.UserId == userId)) users.Add(new MRGSUser(userId));
        }

        /// <summary>Succeeds only for a registered id.</summary>
        public bool authorizeUserWithId(string userId)
        {
            if (!users.Exists(u => u.UserId == userId)) return false;
            AuthorizedUserId = userId;
            return true;
        }
    }

    public class MRGSBank
    {
        private static readonly MRGSBank instance = new MRGSBank();
        public static MRGSBank getInstance() { return instance; }

        /// <summary>Payment reports received (product JSON, transaction JSON); nothing is validated or paid.</summary>
        public readonly List<KeyValuePair<string, string>> SentPaymentInfo = new List<KeyValuePair<string, string>>();

        public void sendPaymentInfo(string product, string transaction) { SentPaymentInfo.Add(new KeyValuePair<string, string>(product, transaction)); }
    }
}
