/*
 * Runs an HTTP listener on a free loopback port and answers each request with the status and UTF-8
 * body that the caller's function returns for the request's path and query. Every path is also
 * recorded in Requests, in arrival order. A single background task accepts one request at a time,
 * so the answer function is never called concurrently. The loop ends when Dispose stops the
 * listener and the pending accept throws.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Game.Tests
{
    // A small HTTP server on this machine for the game's requests: each request is answered by the given function.
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly string Url;

        public LocalServer(Func<string, (int status, string body)> answer)
        {
            // Binding to port 0 lets the OS choose a free port. It is read and released at once so
            // that HttpListener can claim it under the localhost prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        // Stopping the listener makes the pending GetContextAsync throw, and
                        // returning here ends the background task.
                        return;
                    }
                    string path = ctx.Request.Url.PathAndQuery;
                    // The path is enqueued before the answer is computed and written, so a test
                    // that waits on Requests.Count can resume before this response has reached the
                    // client.
                    Requests.Enqueue(path);
                    (int status, string body) = answer(path);
                    ctx.Response.StatusCode = status;
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    // Closing the response sends it to the client; without this call the client's
                    // request would not complete.
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
