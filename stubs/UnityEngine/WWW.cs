// Stand-in for the Unity engine (UnityEngine.WWW): the old web request; real HTTP (or a local file) on a
// background task, yieldable from a coroutine until done. Hosts in GAME_HOST_MAP are pointed at this machine.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        volatile WebResult m_Result;
        Texture2D m_Texture;
        AssetBundle m_AssetBundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form)
            : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            string method = postData == null ? "GET" : "POST";
            var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (headers != null) foreach (var pair in headers) h[pair.Key] = pair.Value;
            if (postData != null && !h.ContainsKey("Content-Type")) h["Content-Type"] = "application/x-www-form-urlencoded";
            WebTransport.Start(method, url, h, postData, 0, true, 32, null).ContinueWith(t =>
            {
                WebResult r = t.IsFaulted || t.Result == null
                    ? new WebResult { NetworkError = true, Error = t.Exception != null ? t.Exception.GetBaseException().Message : "Unknown error" }
                    : t.Result;
                if (!r.NetworkError && r.ResponseCode >= 400) r.Error = r.ResponseCode + " " + StatusText(r.StatusLine);
                m_Result = r;
            });
        }

        /// <summary>
        /// Both overloads ignore version and crc and always start a fresh download, unlike Unity,
        /// which serves a cached copy when the version matches.
        /// </summary>
        [Obsolete("WWW.LoadFromCacheOrDownload: there is no cache here; it downloads.")]
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }

        static string StatusText(string statusLine)
        {
            if (string.IsNullOrEmpty(statusLine)) return "";
            string[] parts = statusLine.Split(new[] { ' ' }, 3);
            return parts.Length == 3 ? parts[2] : "";
        }

        public override bool keepWaiting { get { return m_Result == null; } }

        public string url { get { return m_Url; } }
        public bool isDone { get { return m_Result != null; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 when the result arrives, unlike Unity, which reports
        /// partial progress during the transfer.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public float uploadProgress { get { return isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { var r = m_Result; return r == null ? 0 : r.Body.Length; } }

        public string error { get { var r = m_Result; return r == null ? null : r.Error; } }

        public byte[] bytes
        {
            get { var r = m_Result; return r == null || r.Error != null && r.NetworkError ? new byte[0] : r.Body; }
        }

        public string text
        {
            get
            {
                var r = m_Result;
                if (r == null || r.Body == null) return "";
                byte[] b = r.Body;
                int offset = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, offset, b.Length - offset);
            }
        }

        /// <summary>Response headers with "STATUS" holding the status line, as the engine gives them; empty before done.</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var r = m_Result;
                var h = new Dictionary<string, string>();
                if (r == null) return h;
                foreach (var pair in r.Headers) h[pair.Key.ToUpperInvariant()] = pair.Value;
                if (!string.IsNullOrEmpty(r.StatusLine)) h["STATUS"] = r.StatusLine;
                return h;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    var tex = new Texture2D(2, 2);
                    if (isDone && m_Result.Error == null) tex.LoadImage(bytes);
                    m_Texture = tex;
                }
                return m_Texture;
            }
        }

        public Texture2D textureNonReadable { get { return texture; } }

        public void LoadImageIntoTexture(Texture2D tex) { if (tex != null && isDone) tex.LoadImage(bytes); }

        /// <summary>The downloaded asset bundle: a placeholder bundle file read as AssetBundle.LoadFromMemory does.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null && isDone && m_Result.Error == null) m_AssetBundle = AssetBundle.LoadFromMemory(bytes);
                return m_AssetBundle;
            }
        }

        public AudioClip GetAudioClip() { return GetAudioClip(true); }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        /// <summary>
        /// Returns an empty clip with no samples, ignoring the downloaded bytes and threeD, unlike
        /// Unity, which decodes the response into audio.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            var clip = AudioClip.Create(m_Url ?? "", 0, 1, 44100, stream);
            return clip;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where Dispose aborts a running request and frees its
        /// data.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string EscapeURL(string s, Encoding e) { return UnityWebRequest.EscapeURL(s, e); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }
        public static string UnEscapeURL(string s, Encoding e) { return UnityWebRequest.UnEscapeURL(s, e); }
    }
}
