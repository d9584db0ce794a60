// Stand-in helper for the Unity engine's web requests: runs real HTTP with HttpWebRequest on a background task,
// reads file:// and plain local paths, and rewrites hosts named in the GAME_HOST_MAP setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>What came back from one request.</summary>
    internal sealed class WebResult
    {
        public long ResponseCode;
        public string StatusLine;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public string Error;
        public bool NetworkError;
        public bool Aborted;
    }

    internal static class WebTransport
    {
        /// <summary>Name of the setting that points hosts at this machine:
        /// GAME_HOST_MAP=example.com=127.0.0.1:8080,other.org=127.0.0.1:9000 (scheme and path kept).</summary>
        public const string HostMapVariable = "GAME_HOST_MAP";

        static Dictionary<string, string> s_HostMap;
        static string s_HostMapSource;
        static readonly object s_Lock = new object();

        static Dictionary<string, string> HostMap
        {
            get
            {
                string source = Environment.GetEnvironmentVariable(HostMapVariable) ?? "";
                lock (s_Lock)
                {
                    if (s_HostMap == null || source != s_HostMapSource)
                    {
                        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (string entry in source.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            int eq = entry.IndexOf('=');
                            if (eq <= 0) continue;
                            string host = entry.Substring(0, eq).Trim();
                            string target = entry.Substring(eq + 1).Trim();
                            if (host.Length > 0 && target.Length > 0) map[host] = target;
                        }
                        s_HostMap = map;
                        s_HostMapSource = source;
                    }
                    return s_HostMap;
                }
            }
        }

        /// <summary>Rewrites the host (and port) of a URL whose host is named in GAME_HOST_MAP; returns the URL unchanged otherwise.</summary>
        public static string MapUrl(string url, out bool rewritten)
        {
            rewritten = false;
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri)) return url;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return url;
            string target;
            if (!HostMap.TryGetValue(uri.Host, out target)) return url;
            var builder = new UriBuilder(uri);
            int colon = target.LastIndexOf(':');
            int port;
            if (colon > 0 && int.TryParse(target.Substring(colon + 1), out port))
            {
                builder.Host = target.Substring(0, colon);
                builder.Port = port;
            }
            else
            {
                builder.Host = target;
                builder.Port = -1;
            }
            rewritten = true;
            return builder.Uri.AbsoluteUri;
        }

        /// <summary>Local file path for file:// URLs and plain paths, or null for web URLs.</summary>
        public static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                if (uri.IsFile) return uri.LocalPath;
                if (uri.Scheme == "jar") return null;
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) return null;
            }
            if (url.IndexOf("://", StringComparison.Ordinal) >= 0) return null;
            return url;
        }

        public static Task<WebResult> Start(string method, string url, Dictionary<string, string> headers, byte[] body,
            int timeoutSeconds, bool useHttpContinue, int redirectLimit, Action<HttpWebRequest> onCreated)
        {
            return Task.Run(() => Run(method, url, headers, body, timeoutSeconds, useHttpContinue, redirectLimit, onCreated));
        }

        static WebResult Run(string method, string url, Dictionary<string, string> headers, byte[] body,
            int timeoutSeconds, bool useHttpContinue, int redirectLimit, Action<HttpWebRequest> onCreated)
        {
            var result = new WebResult();
            try
            {
                string local = LocalPath(url);
                if (local != null) return ReadFile(local, result);

                bool rewritten;
                string target = MapUrl(url, out rewritten);
                Uri uri;
                if (!Uri.TryCreate(target, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    result.NetworkError = true;
                    result.Error = "Cannot resolve destination host";
                    return result;
                }

                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = string.IsNullOrEmpty(method) ? "GET" : method;
                request.ServicePoint.Expect100Continue = useHttpContinue;
                request.AllowAutoRedirect = redirectLimit != 0;
                if (redirectLimit > 0) request.MaximumAutomaticRedirections = redirectLimit;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (timeoutSeconds > 0)
                {
                    request.Timeout = timeoutSeconds * 1000;
                    request.ReadWriteTimeout = timeoutSeconds * 1000;
                }
                // This accepts any server certificate, but only for requests whose host was
                // rewritten. Unity, by contrast, checks server certificates unless a certificate
                // handler decides otherwise.
                if (rewritten)
                {
                    // The host was pointed at this machine on purpose: its certificate names the real host.
                    request.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                }
                if (headers != null)
                {
                    foreach (var pair in headers) SetHeader(request, pair.Key, pair.Value);
                }
                if (onCreated != null) onCreated(request);

                if (body != null && body.Length > 0)
                {
                    if (string.IsNullOrEmpty(request.ContentType)) request.ContentType = "application/octet-stream";
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                else if (request.Method == "POST" || request.Method == "PUT")
                {
                    request.ContentLength = 0;
                }

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response is HttpWebResponse)
                    {
                        response = (HttpWebResponse)ex.Response;
                    }
                    else
                    {
                        result.NetworkError = true;
                        result.Aborted = ex.Status == WebExceptionStatus.RequestCanceled;
                        result.Error = DescribeNetworkError(ex);
                        return result;
                    }
                }
                using (response)
                {
                    result.ResponseCode = (long)response.StatusCode;
                    result.StatusLine = string.Format("HTTP/{0} {1} {2}", response.ProtocolVersion, (int)response.StatusCode, response.StatusDescription);
                    foreach (string key in response.Headers.AllKeys) result.Headers[key] = response.Headers[key];
                    using (Stream s = response.GetResponseStream())
                    using (var ms = new MemoryStream())
                    {
                        if (s != null) s.CopyTo(ms);
                        result.Body = ms.ToArray();
                    }
                    if (result.ResponseCode >= 400)
                        result.Error = "HTTP/1.1 " + result.ResponseCode + " " + response.StatusDescription;
                }
            }
            catch (Exception ex)
            {
                result.NetworkError = true;
                result.Error = ex is WebException ? DescribeNetworkError((WebException)ex) : ex.Message;
            }
            return result;
        }

        static WebResult ReadFile(string path, WebResult result)
        {
            if (!File.Exists(path))
            {
                result.NetworkError = true;
                result.Error = "Cannot connect to destination host: file not found: " + path;
                return result;
            }
            result.Body = File.ReadAllBytes(path);
            result.ResponseCode = 0;
            return result;
        }

        static string DescribeNetworkError(WebException ex)
        {
            switch (ex.Status)
            {
                case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                case WebExceptionStatus.Timeout: return "Request timeout";
                case WebExceptionStatus.RequestCanceled: return "Request aborted";
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                default: return "Generic/unknown HTTP error: " + ex.Message;
            }
        }

        static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": request.ContentType = value; break;
                case "accept": request.Accept = value; break;
                case "user-agent": request.UserAgent = value; break;
                case "referer": request.Referer = value; break;
                case "content-length": break;
                case "connection": if (string.Equals(value, "close", StringComparison.OrdinalIgnoreCase)) request.KeepAlive = false; break;
                case "host": request.Host = value; break;
                case "expect": break;
                case "if-modified-since":
                    DateTime date;
                    if (DateTime.TryParse(value, out date)) request.IfModifiedSince = date;
                    break;
                default: request.Headers[name] = value; break;
            }
        }

        /// <summary>application/x-www-form-urlencoded escaping as the engine does it (space as '+').</summary>
        public static string UrlEncode(string s, System.Text.Encoding encoding)
        {
            if (string.IsNullOrEmpty(s)) return s ?? "";
            var sb = new System.Text.StringBuilder();
            foreach (byte b in encoding.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(((int)b).ToString("X2"));
            }
            return sb.ToString();
        }

        public static string UrlDecode(string s, System.Text.Encoding encoding)
        {
            if (string.IsNullOrEmpty(s)) return s ?? "";
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else bytes.AddRange(encoding.GetBytes(c.ToString()));
            }
            return encoding.GetString(bytes.ToArray());
        }

        static bool IsHex(char c) { return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'); }
    }
}
