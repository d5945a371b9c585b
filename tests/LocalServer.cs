using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CrystalLauncherInstaller.Tests
{
    // Serves Files on 127.0.0.1 and counts the requests for each path.
    class LocalServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, int> Requests = new Dictionary<string, int>();
        public readonly string Url;
        private readonly HttpListener listener = new HttpListener();

        public LocalServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int RequestsFor(string path)
        {
            lock (Requests) return Requests.ContainsKey(path) ? Requests[path] : 0;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (Requests) Requests[path] = RequestsFor(path) + 1;
                byte[] body;
                if (Files.TryGetValue(path, out body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
