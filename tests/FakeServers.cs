/*
 * Runs a local HTTP listener that every request the game makes through WebRequest.DefaultWebProxy
 * reaches, records each requested URL and replies with whatever Answer returns for it. The
 * constructor picks a free port, starts listening, points the default proxy at that port and
 * starts a background thread that serves one request at a time. Dispose closes the listener, which
 * ends that thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Soldavia.Tests
{
    /// <summary>
    /// The test's own stand-in for the game's servers: a listener on this machine that the game's WebClient and
    /// XmlDocument reach through WebRequest.DefaultWebProxy, answering each request with the test's Answer.
    /// </summary>
    public sealed class FakeServers : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<Uri> requests = new List<Uri>();

        public Func<Uri, string> Answer = uri => "";

        public FakeServers()
        {
            // Binding to port 0 lets the system choose an unused port; the probe is stopped again
            // so the HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("localhost", port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public List<Uri> Requests
        {
            // Returns a copy taken under the lock, so callers can enumerate it while the serving
            // thread keeps adding.
            get { lock (requests) return new List<Uri>(requests); }
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose has closed the listener, and returning here ends
                // the serving thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                lock (requests) requests.Add(context.Request.Url);
                byte[] data = Encoding.UTF8.GetBytes(Answer(context.Request.Url));
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
