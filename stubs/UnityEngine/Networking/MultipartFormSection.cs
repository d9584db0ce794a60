// Stand-in for the Unity engine (UnityEngine.Networking multipart form sections): named parts of a multipart body.
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        readonly string m_Name;
        readonly byte[] m_Data;
        readonly string m_ContentType;

        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            m_Name = name; m_Data = data; m_ContentType = contentType;
        }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(byte[] data) : this(null, data, null) { }
        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
        {
            encoding = encoding ?? Encoding.UTF8;
            m_Name = name;
            m_Data = encoding.GetBytes(data ?? "");
            m_ContentType = (contentType ?? "text/plain") + "; charset=" + encoding.WebName;
        }
        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }
        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain") { }
        public MultipartFormDataSection(string data) : this(null, data) { }

        public string sectionName { get { return m_Name; } }
        public byte[] sectionData { get { return m_Data; } }
        public string fileName { get { return null; } }
        public string contentType { get { return m_ContentType; } }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        readonly string m_Name;
        readonly byte[] m_Data;
        readonly string m_FileName;
        readonly string m_ContentType;

        /// <summary>
        /// Null or empty data is stored as given in this stub, whereas Unity's
        /// MultipartFormFileSection throws an ArgumentException when it gets a file section without
        /// body data.
        /// </summary>
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            m_Name = name ?? "file";
            m_Data = data;
            m_FileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            m_ContentType = contentType ?? "application/octet-stream";
        }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data ?? ""), string.IsNullOrEmpty(fileName) ? "file.txt" : fileName,
                   "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormFileSection(string data, Encoding dataEncoding, string fileName) : this(null, data, dataEncoding, fileName) { }
        public MultipartFormFileSection(string data, string fileName) : this(null, data, null, fileName) { }

        public string sectionName { get { return m_Name; } }
        public byte[] sectionData { get { return m_Data; } }
        public string fileName { get { return m_FileName; } }
        public string contentType { get { return m_ContentType; } }
    }
}
