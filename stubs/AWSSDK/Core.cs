// Stand-in for the engine-flavoured AWS SDK core (Amazon, Amazon.Runtime, Amazon.Util): configuration, credentials, results and the main-thread queue; talks to no AWS server.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Amazon
{
    public class RegionEndpoint
    {
        private static readonly Dictionary<string, RegionEndpoint> all = new Dictionary<string, RegionEndpoint>();

        public static readonly RegionEndpoint USEast1 = Get("us-east-1", "US East (Virginia)");
        public static readonly RegionEndpoint USWest2 = Get("us-west-2", "US West (Oregon)");
        public static readonly RegionEndpoint EUWest1 = Get("eu-west-1", "EU West (Ireland)");
        public static readonly RegionEndpoint EUCentral1 = Get("eu-central-1", "EU Central (Frankfurt)");
        public static readonly RegionEndpoint APNortheast1 = Get("ap-northeast-1", "Asia Pacific (Tokyo)");

        private RegionEndpoint(string systemName, string displayName)
        {
            SystemName = systemName;
            DisplayName = displayName;
        }

        public string SystemName { get; }
        public string DisplayName { get; }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            lock (all) return all.TryGetValue(systemName, out var r) ? r : Get(systemName, "Unknown");
        }

        private static RegionEndpoint Get(string systemName, string displayName)
        {
            lock (all)
            {
                if (!all.TryGetValue(systemName, out var r)) all[systemName] = r = new RegionEndpoint(systemName, displayName);
                return r;
            }
        }

        public override string ToString() { return SystemName + " (" + DisplayName + ")"; }
    }

    [Flags]
    public enum LoggingOptions { None = 0, Log4Net = 1, SystemDiagnostics = 2, UnityLogger = 4 }
    public enum ResponseLoggingOption { Never, OnError, Always }
    public enum LogMetricsFormatOption { Standard, JSON }

    public class LoggingConfig
    {
        public LoggingOptions LogTo { get; set; } = LoggingOptions.None;
        public ResponseLoggingOption LogResponses { get; set; } = ResponseLoggingOption.Never;
        public int LogResponsesSizeLimit { get; set; } = 1024;
        public bool LogMetrics { get; set; }
        public LogMetricsFormatOption LogMetricsFormat { get; set; }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWWW, UnityWebRequest }

        public static HttpClientOption HttpClient { get; set; } = HttpClientOption.UnityWWW;
        public static LoggingConfig LoggingConfig { get; } = new LoggingConfig();

        /// <summary>Added to the device clock wherever the SDK needs the current time.</summary>
        public static TimeSpan? ManualClockCorrection { get; set; }
    }

    /// <summary>
    /// The SDK's scene component: it marks the thread it was attached on as the main thread and, each frame,
    /// runs the actions that other threads queued for the main thread.
    /// </summary>
    public class UnityInitializer : MonoBehaviour
    {
        private static Thread mainThread;

        public static void AttachToGameObject(GameObject gameObject)
        {
            mainThread = Thread.CurrentThread;
            if (gameObject.GetComponent<UnityInitializer>() == null) gameObject.AddComponent<UnityInitializer>();
        }

        /// <summary>True on the thread the SDK was attached on (or, before that, on any thread that is not a pool thread).</summary>
        public static bool IsMainThread()
        {
            var t = mainThread;
            if (t == null) return !Thread.CurrentThread.IsThreadPoolThread;
            return t == Thread.CurrentThread;
        }

        private void Awake()
        {
            if (mainThread == null) mainThread = Thread.CurrentThread;
        }

        private void Update()
        {
            Amazon.Runtime.Internal.UnityRequestQueue.Instance.RunMainThreadActions();
        }
    }
}

namespace Amazon.Util
{
    public static class AWSSDKUtils
    {
        /// <summary>UTC now, corrected by AWSConfigs.ManualClockCorrection.</summary>
        public static DateTime CorrectedUtcNow
        {
            get
            {
                var now = DateTime.UtcNow;
                var c = AWSConfigs.ManualClockCorrection;
                return c.HasValue ? now + c.Value : now;
            }
        }
    }
}

namespace Amazon.Runtime
{
    public class ImmutableCredentials
    {
        public ImmutableCredentials(string accessKeyId, string secretKey, string token)
        {
            AccessKey = accessKeyId;
            SecretKey = secretKey;
            Token = token;
        }

        public string AccessKey { get; }
        public string SecretKey { get; }
        public string Token { get; }
        public bool UseToken => !string.IsNullOrEmpty(Token);
    }

    public abstract class AWSCredentials
    {
        public abstract ImmutableCredentials GetCredentials();
    }

    /// <summary>Credentials that are generated on first use and again once they are about to expire.</summary>
    public abstract class RefreshingAWSCredentials : AWSCredentials, IDisposable
    {
        public class CredentialsRefreshState
        {
            public CredentialsRefreshState() { }

            public CredentialsRefreshState(ImmutableCredentials credentials, DateTime expiration)
            {
                Credentials = credentials;
                Expiration = expiration;
            }

            public ImmutableCredentials Credentials { get; set; }
            /// <summary>UTC.</summary>
            public DateTime Expiration { get; set; }
        }

        private readonly object refreshLock = new object();
        private CredentialsRefreshState currentState;

        /// <summary>How long before the expiration the credentials already count as expired.</summary>
        public TimeSpan PreemptExpiryTime { get; set; } = TimeSpan.FromMinutes(15);

        public override ImmutableCredentials GetCredentials()
        {
            lock (refreshLock)
            {
                if (currentState == null || currentState.Credentials == null || Amazon.Util.AWSSDKUtils.CorrectedUtcNow >= currentState.Expiration - PreemptExpiryTime)
                {
                    currentState = GenerateNewCredentials();
                }
                return currentState == null ? null : currentState.Credentials;
            }
        }

        public virtual void ClearCredentials()
        {
            lock (refreshLock) currentState = null;
        }

        protected virtual CredentialsRefreshState GenerateNewCredentials()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class AmazonServiceException : Exception
    {
        public AmazonServiceException() { }
        public AmazonServiceException(string message) : base(message) { }
        public AmazonServiceException(string message, Exception innerException) : base(message, innerException) { }
        public AmazonServiceException(string message, string errorCode, int statusCode) : base(message)
        {
            ErrorCode = errorCode;
            StatusCode = statusCode;
        }

        public string ErrorCode { get; set; }
        public int StatusCode { get; set; }
        public string RequestId { get; set; }
    }

    public class AsyncOptions
    {
        /// <summary>True (the default): the callback is queued to the main thread.</summary>
        public bool ExecuteCallbackOnMainThread { get; set; } = true;
        public object State { get; set; }
    }

    public abstract class AmazonWebServiceRequest { }

    public abstract class AmazonWebServiceResponse
    {
        public int HttpStatusCode { get; set; } = 200;
    }

    public class AmazonServiceResult<TRequest, TResponse>
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse
    {
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception, object state)
        {
            Request = request;
            Response = response;
            Exception = exception;
            State = state;
        }

        public TRequest Request { get; }
        public TResponse Response { get; }
        public Exception Exception { get; }
        public object State { get; }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject)
        where TRequest : AmazonWebServiceRequest
        where TResponse : AmazonWebServiceResponse;

    public abstract class ClientConfig
    {
        /// <summary>
        /// This stub keeps only the region. The SDK's ClientConfig also carries settings such as
        /// ServiceURL, timeouts and retry counts.
        /// </summary>
        public RegionEndpoint RegionEndpoint { get; set; }
    }
}

namespace Amazon.Runtime.Internal
{
    /// <summary>Actions queued from any thread, run on the main thread by UnityInitializer's Update (or a test's own call).</summary>
    public class UnityRequestQueue
    {
        private static readonly UnityRequestQueue instance = new UnityRequestQueue();
        private readonly Queue<Action> mainThreadActions = new Queue<Action>();

        public static UnityRequestQueue Instance => instance;

        public void ExecuteOnMainThread(Action action)
        {
            lock (mainThreadActions) mainThreadActions.Enqueue(action);
        }

        /// <summary>Runs every queued action, including those queued while running; returns how many ran.</summary>
        public int RunMainThreadActions()
        {
            int count = 0;
            while (true)
            {
                Action next;
                lock (mainThreadActions)
                {
                    if (mainThreadActions.Count == 0) return count;
                    next = mainThreadActions.Dequeue();
                }
                count++;
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace Amazon.Runtime.Internal.Util
{
    /// <summary>Writes to the engine log when AWSConfigs.LoggingConfig.LogTo includes UnityLogger.</summary>
    public class Logger
    {
        private readonly string name;

        private Logger(Type type) { name = type == null ? "AWS" : type.Name; }

        public static Logger GetLogger(Type type) { return new Logger(type); }

        /// <summary>
        /// Only the UnityLogger flag has an effect in this stub. In the SDK, the Log4Net and
        /// SystemDiagnostics flags also send output to those loggers, but here they are ignored.
        /// </summary>
        private static bool Enabled => (AWSConfigs.LoggingConfig.LogTo & LoggingOptions.UnityLogger) != 0;

        public void InfoFormat(string messageFormat, params object[] args)
        {
            if (Enabled) Debug.Log(name + ": " + Format(messageFormat, args));
        }

        public void DebugFormat(string messageFormat, params object[] args)
        {
            if (Enabled) Debug.Log(name + ": " + Format(messageFormat, args));
        }

        public void Error(Exception exception, string messageFormat, params object[] args)
        {
            if (Enabled) Debug.LogError(name + ": " + Format(messageFormat, args) + (exception == null ? string.Empty : " " + exception));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        }
    }
}
