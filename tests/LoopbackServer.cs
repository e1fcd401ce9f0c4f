/*
 * Provides a local HTTP endpoint for tests that need a store answering with a chosen status, or a
 * port nothing listens on. The constructor starts the listener and a background loop that takes
 * one request at a time. For each request, the loop copies the method, headers and body into the
 * public fields and answers from AnswerStatus and AnswerBody. Dispose closes the listener, which
 * ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 and a free port that answers every request with the status,
    /// header and body it was given, and keeps what the last request carried.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Read again for every request, so a test can change the answer between requests.
        /// </summary>
        public HttpStatusCode AnswerStatus = HttpStatusCode.OK;
        public string AnswerBody = "";

        public string Method;
        public string Body;
        public WebHeaderCollection Headers;
        public int RequestCount;

        public Uri BaseUri { get; }

        public LoopbackServer()
        {
            BaseUri = new Uri("http://127.0.0.1:" + FreePort() + "/");
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The probe stops at once, so the returned
            // port is free but not reserved.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this wait throw, which ends the loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Method = context.Request.HttpMethod;
                // Copied, so the headers stay readable after the context is closed.
                Headers = new WebHeaderCollection { context.Request.Headers };
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    Body = reader.ReadToEnd();
                }
                RequestCount++;
                byte[] answer = Encoding.UTF8.GetBytes(AnswerBody);
                context.Response.StatusCode = (int)AnswerStatus;
                context.Response.ContentType = "text/plain";
                // Every response also carries this header and a text/plain content type.
                context.Response.Headers.Add("X-Answer", "from-server");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
