using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// A small HTTP server on 127.0.0.1 for the tests: it serves the files added to it and answers a
/// "Range: bytes=N-" request with 206 and the bytes from N on. A file may begin with bytes that it
/// does not hold: a request that starts among them gets the headers, and then the connection drops.
/// It is never closed: Mono aborts at exit when a listener was closed while a client still kept its
/// connection.
/// </summary>
internal sealed class TestHttpServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    private readonly Dictionary<string, string> types = new Dictionary<string, string>();
    private readonly Dictionary<string, long> skipped = new Dictionary<string, long>();

    public readonly string Url = "http://127.0.0.1:" + TestHttpServer.GetFreePort() + "/";

    public readonly List<string> Ranges = new List<string>();

    public TestHttpServer()
    {
        this.listener.Prefixes.Add(this.Url);
        this.listener.Start();
        Thread thread = new Thread(this.Serve);
        thread.IsBackground = true;
        thread.Start();
    }

    public static int GetFreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Add(string name, byte[] data, string contentType)
    {
        this.Add(name, 0L, data, contentType);
    }

    public void Add(string name, long skipped, byte[] data, string contentType)
    {
        lock (this.files)
        {
            this.files[name] = data;
            this.types[name] = contentType;
            this.skipped[name] = skipped;
        }
    }

    private void Serve()
    {
        while (this.listener.IsListening)
        {
            try
            {
                this.Answer(this.listener.GetContext());
            }
            catch (Exception)
            {
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        string name = context.Request.Url.AbsolutePath.TrimStart('/');
        byte[] data;
        string contentType;
        long skipped;
        lock (this.files)
        {
            this.files.TryGetValue(name, out data);
            this.types.TryGetValue(name, out contentType);
            this.skipped.TryGetValue(name, out skipped);
        }
        if (data == null)
        {
            context.Response.StatusCode = 404;
            context.Response.Close();
            return;
        }
        long start = 0;
        string range = context.Request.Headers["Range"];
        if (range != null)
        {
            lock (this.Ranges)
            {
                this.Ranges.Add(range);
            }
            start = long.Parse(range.Substring("bytes=".Length).Split('-')[0]);
            context.Response.StatusCode = 206;
            context.Response.AddHeader("Content-Range", "bytes " + start + "-" + (skipped + data.Length - 1) + "/" + (skipped + data.Length));
        }
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = skipped + data.Length - start;
        if (start < skipped)
        {
            // Writing nothing sends the headers.
            context.Response.OutputStream.Write(data, 0, 0);
            context.Response.Abort();
            return;
        }
        context.Response.OutputStream.Write(data, (int) (start - skipped), (int) (skipped + data.Length - start));
        context.Response.Close();
    }
}
