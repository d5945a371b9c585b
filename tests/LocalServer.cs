/*
 * Runs an HttpListener on a free loopback port, answering each request on a background thread
 * until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CrystalLauncherInstaller.Tests
{
    // Serves Files on 127.0.0.1 and counts the requests for each of them.
    class LocalServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Written by the server thread; the tests read these counts after their own calls have
        /// returned.
        /// </summary>
        public readonly Dictionary<string, int> Requests = new Dictionary<string, int>();
        public readonly string Url;
        private readonly HttpListener listener = new HttpListener();

        public LocalServer()
        {
            // Binding to port 0 makes the system choose a free port. The probe is stopped so that
            // HttpListener can listen on that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext blocks until a request arrives. Closing the listener in Dispose
                    // makes it throw, and the empty catch ends the loop.
                    HttpListenerContext context = listener.GetContext();
                    // The path without its leading slash is the key: /jre.zip looks up jre.zip.
                    string name = context.Request.Url.AbsolutePath.TrimStart('/');
                    int count;
                    // TryGetValue leaves count at 0 for a new name, so the first request records
                    // 1.
                    Requests.TryGetValue(name, out count);
                    Requests[name] = count + 1;
                    // An unknown name gets 404 with an empty body.
                    context.Response.StatusCode = Files.ContainsKey(name) ? 200 : 404;
                    if (Files.ContainsKey(name))
                    {
                        context.Response.OutputStream.Write(Files[name], 0, Files[name].Length);
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
