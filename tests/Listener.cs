using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace App.Tests
{
    /// <summary>
    /// A loopback HTTP listener of the tests' own: answers every request with the status and body
    /// it is given and records the path it was asked for.
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
        public int StatusCode = 200;
        public string Body = "{}";
        public string LastPath;

        public Listener()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        /// <summary>
        /// A loopback port that nothing listens on when the call returns.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Answer(IAsyncResult pending)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(pending);
            }
            catch (Exception)
            {
                return;
            }
            listener.BeginGetContext(Answer, null);
            LastPath = context.Request.Url.AbsolutePath;
            byte[] body = Encoding.UTF8.GetBytes(Body);
            context.Response.StatusCode = StatusCode;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
