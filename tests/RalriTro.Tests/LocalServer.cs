/*
 * Runs a small HTTP server on the loopback address for tests. A background task answers each
 * request with the same body and content type until Dispose closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RalriTro.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 at a free port that answers every request with one body.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LocalServer(byte[] body, string contentType)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, GetContextAsync throws, and returning here
                    // is what ends the background loop.
                    try { context = await listener.GetContextAsync(); }
                    catch { return; }
                    context.Response.ContentType = contentType;
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; private set; }

        public static int FreePort()
        {
            // Port 0 makes the system choose an unused port; the probe is stopped again so that
            // the port is free for the HttpListener, or for nothing at all in the test that
            // expects a refused connection.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
