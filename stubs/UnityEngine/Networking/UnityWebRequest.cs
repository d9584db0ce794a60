// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest): real HTTP on a background task;
// hosts named in GAME_HOST_MAP are pointed at this machine (see WebTransport).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly object m_Lock = new object();
        UnityWebRequestAsyncOperation m_Operation;
        HttpWebRequest m_Http;
        volatile WebResult m_Result;
        volatile bool m_Sent;
        bool m_Disposed;
        bool m_AbortRequested;

        public UnityWebRequest() : this((string)null, kHttpVerbGET, null, null) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET, null, null) { }
        public UnityWebRequest(Uri uri) : this(uri == null ? null : uri.AbsoluteUri) { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }
        public UnityWebRequest(Uri uri, string method) : this(uri == null ? null : uri.AbsoluteUri, method) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method ?? kHttpVerbGET;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
            redirectLimit = 32;
            useHttpContinue = true;
            chunkedTransfer = true;
            disposeDownloadHandlerOnDispose = true;
            disposeUploadHandlerOnDispose = true;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri == null ? null : uri.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        public string url { get; set; }
        public Uri uri { get { return url == null ? null : new Uri(url); } set { url = value == null ? null : value.AbsoluteUri; } }
        public string method { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; }
        public bool useHttpContinue { get; set; }
        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }
        public bool disposeUploadHandlerOnDispose { get; set; }

        public bool isModifiable { get { return !m_Sent; } }
        public bool isDone { get { return m_Result != null; } }
        public bool isNetworkError { get { var r = m_Result; return r != null && r.NetworkError; } }
        public bool isHttpError { get { var r = m_Result; return r != null && !r.NetworkError && r.ResponseCode >= 400; } }
        public string error { get { var r = m_Result; return r == null ? null : r.Error; } }
        public long responseCode { get { var r = m_Result; return r == null ? -1 : r.ResponseCode; } }
        /// <summary>
        /// Download and upload progress take only the values -1 (not sent), 0 (in flight) and 1
        /// (done) in this stub, whereas Unity reports fractional progress while bytes are moving.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : (m_Sent ? 0f : -1f); } }
        public float uploadProgress { get { return isDone ? 1f : (m_Sent ? 0f : -1f); } }
        public ulong downloadedBytes { get { var r = m_Result; return r == null ? 0UL : (ulong)r.Body.Length; } }
        public ulong uploadedBytes { get { return isDone && uploadHandler != null && uploadHandler.data != null ? (ulong)uploadHandler.data.Length : 0UL; } }

        /// <summary>
        /// DataProcessingError is never returned here, because no download handler in this stub
        /// reports a failure, whereas Unity returns it when the download handler fails to process
        /// the received data.
        /// </summary>
        public Result result
        {
            get
            {
                var r = m_Result;
                if (r == null) return Result.InProgress;
                if (r.NetworkError) return Result.ConnectionError;
                if (r.ResponseCode >= 400) return Result.ProtocolError;
                return Result.Success;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string v;
            return m_RequestHeaders.TryGetValue(name, out v) ? v : null;
        }

        public string GetResponseHeader(string name)
        {
            var r = m_Result;
            string v;
            if (r == null || name == null) return null;
            return r.Headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            var r = m_Result;
            if (r == null || r.Headers.Count == 0) return null;
            return new Dictionary<string, string>(r.Headers, StringComparer.OrdinalIgnoreCase);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            lock (m_Lock)
            {
                if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
                if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent");
                m_Sent = true;
                m_Operation = new UnityWebRequestAsyncOperation();
                m_Operation.webRequest = this;
            }

            var headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase);
            byte[] body = uploadHandler == null ? null : uploadHandler.data;
            if (uploadHandler != null && !headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = string.IsNullOrEmpty(uploadHandler.contentType) ? "application/octet-stream" : uploadHandler.contentType;

            var op = m_Operation;
            Task<WebResult> task = WebTransport.Start(method, url, headers, body, timeout, useHttpContinue, redirectLimit,
                http => { lock (m_Lock) { m_Http = http; if (m_AbortRequested) http.Abort(); } });
            task.ContinueWith(t =>
            {
                WebResult r = t.IsFaulted || t.Result == null
                    ? new WebResult { NetworkError = true, Error = t.Exception != null ? t.Exception.GetBaseException().Message : "Unknown error" }
                    : t.Result;
                if (m_AbortRequested && r.Error == null) { r.NetworkError = true; r.Error = "Request aborted"; }
                var handler = downloadHandler;
                if (handler != null)
                {
                    string contentType;
                    r.Headers.TryGetValue("Content-Type", out contentType);
                    handler.Receive(r.Body, contentType);
                }
                if (uploadHandler != null) uploadHandler.progress = 1f;
                m_Result = r;
                op.MarkDone();
            });
            return op;
        }

        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            lock (m_Lock)
            {
                m_AbortRequested = true;
                if (m_Http != null) m_Http.Abort();
            }
        }

        public void Dispose()
        {
            lock (m_Lock)
            {
                if (m_Disposed) return;
                m_Disposed = true;
                if (m_Sent && m_Result == null)
                {
                    m_AbortRequested = true;
                    if (m_Http != null) m_Http.Abort();
                }
            }
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        // ---- factories ----

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }

        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }
        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        /// <summary>Posts the string URL-encoded as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WebTransport.UrlEncode(postData, Encoding.UTF8));
            var upload = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] data = formData.data;
                var upload = new UploadHandlerRaw(data.Length == 0 ? null : data);
                string contentType;
                var headers = formData.headers;
                if (headers.TryGetValue("Content-Type", out contentType)) upload.contentType = contentType;
                foreach (var pair in headers) request.SetRequestHeader(pair.Key, pair.Value);
                request.uploadHandler = upload;
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            byte[] data = SerializeSimpleForm(formFields);
            var upload = new UploadHandlerRaw(data.Length == 0 ? null : data) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            return Post(uri, multipartFormSections, GenerateBoundary());
        }

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            byte[] data = SerializeFormSections(multipartFormSections, boundary);
            var upload = new UploadHandlerRaw(data)
            {
                contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary, 0, boundary.Length)
            };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static byte[] GenerateBoundary()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var rnd = new System.Random();
            byte[] b = new byte[40];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[rnd.Next(chars.Length)];
            return b;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            if (multipartFormSections == null || multipartFormSections.Count == 0) return null;
            var ms = new MemoryStream();
            byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
            byte[] dashes = Encoding.UTF8.GetBytes("--");
            foreach (var section in multipartFormSections)
            {
                ms.Write(crlf, 0, crlf.Length);
                ms.Write(dashes, 0, dashes.Length);
                ms.Write(boundary, 0, boundary.Length);
                ms.Write(crlf, 0, crlf.Length);
                var sb = new StringBuilder("Content-Disposition: form-data");
                if (!string.IsNullOrEmpty(section.sectionName)) sb.Append("; name=\"").Append(section.sectionName).Append('"');
                if (!string.IsNullOrEmpty(section.fileName)) sb.Append("; filename=\"").Append(section.fileName).Append('"');
                sb.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType)) sb.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                sb.Append("\r\n");
                byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
                ms.Write(head, 0, head.Length);
                byte[] data = section.sectionData ?? new byte[0];
                ms.Write(data, 0, data.Length);
            }
            ms.Write(crlf, 0, crlf.Length);
            ms.Write(dashes, 0, dashes.Length);
            ms.Write(boundary, 0, boundary.Length);
            ms.Write(dashes, 0, dashes.Length);
            ms.Write(crlf, 0, crlf.Length);
            return ms.ToArray();
        }

        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            var sb = new StringBuilder();
            if (formFields != null)
            {
                foreach (var pair in formFields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebTransport.UrlEncode(pair.Key, Encoding.UTF8)).Append('=').Append(WebTransport.UrlEncode(pair.Value, Encoding.UTF8));
                }
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            return WebTransport.UrlEncode(s, e ?? Encoding.UTF8);
        }
        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            return WebTransport.UrlDecode(s, e ?? Encoding.UTF8);
        }
    }
}
