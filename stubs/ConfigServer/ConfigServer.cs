// Stand-in for the game's config/content server (config.example: the crypted config DAZW/Android/{version}.cfg and
// the localization param_L10nUrl names): serves the files of one folder (stubs/ConfigServer/files/, laid out as the
// URL paths) and the bodies put in at start, over HTTP on 127.0.0.1; 404 for anything else.
// files/DAZW/L10n/localization.json.gz is Resources/localization.json gzipped (`gzip -9n`).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class ConfigServer : IDisposable
{
    readonly string m_Root;
    readonly Dictionary<string, byte[]> m_Put = new Dictionary<string, byte[]>();
    HttpListener m_Listener;

    public ConfigServer(string folder) { m_Root = Path.GetFullPath(folder); }

    /// "127.0.0.1:port" once started (the form GAME_HOST_MAP takes).
    public string Address { get; private set; }

    /// Serves body at urlPath (e.g. "/DAZW/Android/1.0.0.cfg") instead of a file.
    public void Put(string urlPath, byte[] body) { lock (m_Put) m_Put[urlPath] = body; }

    public void Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = "127.0.0.1:" + port;
        m_Listener = new HttpListener();
        m_Listener.Prefixes.Add("http://" + Address + "/");
        m_Listener.Start();
        var listener = m_Listener;
        new Thread(() => Serve(listener)) { IsBackground = true, Name = "ConfigServer" }.Start();
    }

    public void Stop()
    {
        if (m_Listener == null) return;
        m_Listener.Close();
        m_Listener = null;
    }

    public void Dispose() { Stop(); }

    void Serve(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; }
            try
            {
                byte[] body = Find(ctx.Request.Url.AbsolutePath);
                ctx.Response.StatusCode = body == null ? 404 : 200;
                if (body == null) body = new byte[0];
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { ctx.Response.Abort(); }
        }
    }

    byte[] Find(string urlPath)
    {
        lock (m_Put)
        {
            byte[] put;
            if (m_Put.TryGetValue(urlPath, out put)) return put;
        }
        string path = Path.GetFullPath(Path.Combine(m_Root, Uri.UnescapeDataString(urlPath).TrimStart('/')));
        if (!path.StartsWith(m_Root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(path)) return null;
        return File.ReadAllBytes(path);
    }
}
