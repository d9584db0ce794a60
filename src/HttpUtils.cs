/*
 * Reads HTTP status codes from UnityWebRequest and from legacy WWW responses, and builds a
 * multipart/form-data POST request that uploads a single file. PostFile takes a generated boundary
 * and gets the opening and closing delimiters from GetBoundaryDelimeter. It joins them with the
 * part headers and file bytes into one body array, which it sends as a raw upload. The Crlf and
 * Hyphen constants are shared by both methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Networking;
using UnityEngine.Scripting;

public static class HttpUtils
{
    public static int GetStatusCode(this UnityWebRequest request)
    {
        // responseCode is a long, so the cast narrows it to int.
        return (int)request.responseCode;
    }

    public static int GetStatusCode(this UnityEngine.WWW www)
    {
        if (www.responseHeaders == null)
            return 0;

        // Parses the status line. For "HTTP/1.1 404 Not Found", s is 8 and e is 12, which yields
        // "404". Any missing or malformed piece returns 0, including a line with no text after the
        // code.
        if (!www.responseHeaders.TryGetValue("STATUS", out var status))
            return 0;

        if (string.IsNullOrEmpty(status))
            return 0;

        if (!status.StartsWith("HTTP/"))
            return 0;

        int s = status.IndexOf(' ');

        if (s == -1)
            return 0;

        int e = status.IndexOf(' ', s + 1);

        if (e == -1)
            return 0;

        string substr = status.Substring(s + 1, e - s - 1);
        int code = 0;

        if (!int.TryParse(substr, out code))
            return 0;

        return code;
    }


    // https://forum.unity.com/threads/posting-a-file-to-s3-using-unitywebrequest-wwwform.416109/
    public static UnityWebRequest PostFile(string url, string filePath, string fieldName, string serverFilename, string contentType)
    {

        byte[] boundary = UnityWebRequest.GenerateBoundary();
        byte[] curtainDelimiter = GetBoundaryDelimeter(boundary, false);
        byte[] trailerDelimiter = GetBoundaryDelimeter(boundary, true);

        // The parts must stay in this order, with the blank Crlf line separating the part headers
        // from the file bytes.
        List<byte[]> bodyPayload = new List<byte[]>
        {
            curtainDelimiter,
            Encoding.UTF8.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", fieldName, serverFilename)),
            Encoding.UTF8.GetBytes(String.Format("Content-Type: {0}\r\n", contentType)),
            Crlf,
            File.ReadAllBytes(filePath),
            trailerDelimiter
        };

        // Sizes the buffer to the total of all parts, then copies each part at a running offset.
        byte[] body = new byte[bodyPayload.Sum(b => b.Length)];
        int dstOffset = 0;
        for (int i = 0; i < bodyPayload.Count; i++)
        {
            byte[] src = bodyPayload[i];
            Buffer.BlockCopy(src, 0, body, dstOffset, src.Length);

            dstOffset += src.Length;
        }

        var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);

        // The quoted boundary must match the bytes used in the body delimiters.
        request.SetRequestHeader("Content-Type", "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(boundary) + '\"');
        request.uploadHandler = new UploadHandlerRaw(body);
        // Turns off the Expect: 100-continue handshake.
        request.useHttpContinue = false;

        return request;
    }


    /// <summary>
    /// The opening form is "--" + boundary + CRLF and the closing form is CRLF + "--" + boundary +
    /// "--", so a 40-byte boundary gives 44 or 46 bytes.
    /// </summary>
    private static byte[] GetBoundaryDelimeter(byte[] boundary, bool isLast)
    {
        byte[] delimeter = new byte[boundary.Length + (isLast ? 6 : 4)];
        int dstOffset = 0;

        if (isLast)
        {
            Buffer.BlockCopy(Crlf, 0, delimeter, dstOffset, Crlf.Length);
            dstOffset += Crlf.Length;
        }

        delimeter[dstOffset++] = Hyphen;
        delimeter[dstOffset++] = Hyphen;
        Buffer.BlockCopy(boundary, 0, delimeter, dstOffset, boundary.Length);
        dstOffset += boundary.Length;

        if (!isLast)
        {
            Buffer.BlockCopy(Crlf, 0, delimeter, dstOffset, Crlf.Length);
            dstOffset += Crlf.Length;
        }
        else
        {
            delimeter[dstOffset++] = Hyphen;
            delimeter[dstOffset++] = Hyphen;
        }

        return delimeter;
    }

    private static readonly byte[] Crlf = new byte[] { 13, 10 };
    private const byte Hyphen = 45;
}
