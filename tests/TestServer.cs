/*
 * Runs a loopback HTTP listener on a port from FreePort and hands each request, with its body read
 * as text, to the handler on its own task. The constructor starts the accept loop without awaiting
 * it. The loop ends when the listener stops and GetContextAsync throws, which Dispose brings about
 * by closing the listener. The response is closed in a finally block once the handler finishes,
 * whether the handler succeeded or threw.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests; each request goes to the handler, which
    /// answers with Reply.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerContext, string, Task> _handler;

        public string Url { get; }

        public TestServer(Func<HttpListenerContext, string, Task> handler)
        {
            _handler = handler;
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Loop();
        }

        /// <summary>
        /// Binding to port 0 makes the system pick a free port, which is read back and then
        /// released for the caller to use.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sets the status and content type, then writes the body; it does not close the response,
        /// because the loop does that after the handler returns.
        /// </summary>
        public static async Task Reply(HttpListenerContext context, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContextAsync throws once the listener is closed, and that ends the loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // Each request runs on its own task, so a slow handler does not hold up the next
                // accept; the tests that send requests concurrently need that.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                        await _handler(context, body);
                    }
                    finally
                    {
                        // Closing the response finishes it for the client. Doing so in finally
                        // means a handler that throws still ends the request.
                        context.Response.Close();
                    }
                });
            }
        }

        public void Dispose() => _listener.Close();
    }
}
