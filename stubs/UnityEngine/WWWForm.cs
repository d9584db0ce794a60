// Stand-in for the Unity engine (UnityEngine.WWWForm): builds url-encoded or multipart form bodies.
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<byte[]> m_Values = new List<byte[]>();
        readonly List<string> m_Names = new List<string>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly byte[] m_Boundary;
        bool m_ContainsFiles;

        public WWWForm()
        {
            m_Boundary = UnityWebRequest.GenerateBoundary();
        }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_FileNames.Add(null);
            m_Values.Add((e ?? Encoding.UTF8).GetBytes(value ?? ""));
            m_Types.Add("text/plain; charset=\"" + (e ?? Encoding.UTF8).WebName + "\"");
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_ContainsFiles = true;
            bool isPng = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47;
            if (fileName == null) fileName = fieldName + (isPng ? ".png" : ".dat");
            if (mimeType == null) mimeType = isPng ? "image/png" : "application/octet-stream";
            m_Names.Add(fieldName);
            m_FileNames.Add(fileName);
            m_Values.Add(contents ?? new byte[0]);
            m_Types.Add(mimeType);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                if (m_ContainsFiles)
                    h["Content-Type"] = "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(m_Boundary, 0, m_Boundary.Length) + "\"";
                else
                    h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                if (m_ContainsFiles)
                {
                    var ms = new MemoryStream();
                    byte[] dashes = Encoding.ASCII.GetBytes("--");
                    byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        ms.Write(crlf, 0, crlf.Length);
                        ms.Write(dashes, 0, dashes.Length);
                        ms.Write(m_Boundary, 0, m_Boundary.Length);
                        var sb = new StringBuilder("\r\nContent-Type: ").Append(m_Types[i]).Append("\r\nContent-disposition: form-data; name=\"").Append(m_Names[i]).Append('"');
                        if (m_FileNames[i] != null) sb.Append("; filename=\"").Append(m_FileNames[i]).Append('"');
                        sb.Append("\r\n\r\n");
                        byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
                        ms.Write(head, 0, head.Length);
                        ms.Write(m_Values[i], 0, m_Values[i].Length);
                    }
                    ms.Write(crlf, 0, crlf.Length);
                    ms.Write(dashes, 0, dashes.Length);
                    ms.Write(m_Boundary, 0, m_Boundary.Length);
                    ms.Write(dashes, 0, dashes.Length);
                    ms.Write(crlf, 0, crlf.Length);
                    return ms.ToArray();
                }
                var body = new StringBuilder();
                for (int i = 0; i < m_Names.Count; i++)
                {
                    if (i > 0) body.Append('&');
                    // Each value's stored bytes are read back as UTF-8 text before being
                    // url-encoded, whatever encoding AddField was given, so a field added with
                    // another encoding such as UTF-16 is sent altered; Unity url-encodes the
                    // stored bytes as they are.
                    body.Append(WebTransport.UrlEncode(m_Names[i], Encoding.UTF8)).Append('=')
                        .Append(WebTransport.UrlEncode(Encoding.UTF8.GetString(m_Values[i]), Encoding.UTF8));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
