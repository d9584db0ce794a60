// Stand-in for the Facebook SDK for Unity (Facebook.Unity): nobody is signed in; every call answers through its callback with a cancelled result.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    /// <summary>The token of the signed-in user; there is none here, so CurrentAccessToken stays null.</summary>
    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions ?? new string[0];
        }

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public enum HttpMethod { GET, POST, DELETE }

    /// <summary>A cancelled answer: no error text, no data, Cancelled = true.</summary>
    internal sealed class CancelledResult : ILoginResult, IAppRequestResult, IGraphResult
    {
        public string Error => null;
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public string RawResult => string.Empty;
        public bool Cancelled => true;
        public AccessToken AccessToken => null;
        public string RequestID => null;
        public IEnumerable<string> To => new string[0];
        public IList<object> ResultList { get; } = new List<object>();
    }

    public static class FB
    {
        /// <summary>App events handed to LogAppEvent, kept in order (name, value, parameters).</summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> LoggedAppEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Calls onInitComplete at once, before Init returns, and never uses onHideUnity; the
        /// Facebook SDK initializes asynchronously and calls back later.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            lock (LoggedAppEvents)
                LoggedAppEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(logEvent, parameters == null ? null : new Dictionary<string, object>(parameters)));
        }

        /// <summary>
        /// Answers at once with a cancelled result and shows no login dialog, so IsLoggedIn stays
        /// false, whereas the SDK lets the user sign in.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new CancelledResult());
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            callback?.Invoke(new CancelledResult());
        }

        /// <summary>
        /// No Graph request is sent; the callback gets a cancelled result with an empty ResultList
        /// instead of the response.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(new CancelledResult());
        }
    }
}
