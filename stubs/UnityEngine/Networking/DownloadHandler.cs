// Stand-in for the Unity engine (UnityEngine.Networking.DownloadHandler and kin): keeps the bytes a request received.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        volatile bool m_IsDone;

        public bool isDone { get { return m_IsDone; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_Data; }
        /// <summary>
        /// The text is always decoded as UTF-8, and the Content-Type passed to Receive is ignored,
        /// whereas Unity's DownloadHandler picks the text encoding from the charset in the
        /// response's Content-Type header.
        /// </summary>
        protected virtual string GetText()
        {
            byte[] d = GetData();
            return d == null ? null : Encoding.UTF8.GetString(d);
        }
        protected virtual float GetProgress() { return m_IsDone ? 1f : 0f; }

        /// <summary>Called by the request when the response body has arrived.</summary>
        internal virtual void Receive(byte[] body, string contentType)
        {
            m_Data = body ?? new byte[0];
            m_IsDone = true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }

        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler == null ? null : www.downloadHandler.text;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;
        byte[] m_Bytes;

        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        internal override void Receive(byte[] body, string contentType)
        {
            m_Bytes = body;
            base.Receive(body, contentType);
        }

        /// <summary>The received image as a texture (created on first use, on the calling thread).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Bytes != null)
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(m_Bytes, !m_Readable);
                    m_Texture = tex;
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var handler = www.downloadHandler as DownloadHandlerTexture;
            return handler == null ? null : handler.texture;
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        string m_ContentType;

        public byte[] data { get { return m_Data; } }
        public string contentType { get { return m_ContentType; } set { m_ContentType = value; } }
        public float progress { get; internal set; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
        public static UnityWebRequest GetTexture(Uri uri) { return GetTexture(uri.AbsoluteUri, false); }
    }
}
