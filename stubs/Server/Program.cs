// Stand-in for the game's backend server ("BrabeMex"): a console program that listens on this machine only and answers
// the endpoints the game's brabemex services call, from what it was sent, kept in memory while it runs. The game is
// pointed at it with BACKEND_URL=http://localhost:<port> (read by the WWW stand-in).
//
//   Server [--port N] [--devmsg FILE] [--broadcast FILE] [--app-version X.Y.Z] [--app-link URL]
//
// The port is --port, else the environment variable SERVER_PORT, else 5080. --devmsg and --broadcast name JSON files
// {"messages": [...]} of dev messages and broadcasts an operator queues (see DevMsgEndpoint, BroadcastEndpoint).
using System;
using System.Net;
using System.Text;

namespace Server
{
    public static class Program
    {
        public const int DefaultPort = 5080;

        public static int Main(string[] _args)
        {
            string port = Environment.GetEnvironmentVariable("SERVER_PORT");
            string devMsgFile = null;
            string broadcastFile = null;
            string appVersion = "0.0.0";
            string appLink = "market://details?id=com.example.spaceclicker";

            for (int i = 0; i < _args.Length; i++)
            {
                string value = i + 1 < _args.Length ? _args[i + 1] : null;
                switch (_args[i])
                {
                    case "--port": port = value; i++; break;
                    case "--devmsg": devMsgFile = value; i++; break;
                    case "--broadcast": broadcastFile = value; i++; break;
                    case "--app-version": appVersion = value; i++; break;
                    case "--app-link": appLink = value; i++; break;
                    default:
                        Console.Error.WriteLine("Unknown option " + _args[i]);
                        Console.Error.WriteLine("Usage: Server [--port N] [--devmsg FILE] [--broadcast FILE] [--app-version X.Y.Z] [--app-link URL]");
                        return 2;
                }
            }

            int portNumber;
            if (string.IsNullOrEmpty(port))
            {
                portNumber = DefaultPort;
            }
            else if (!int.TryParse(port, out portNumber) || portNumber <= 0 || portNumber > 65535)
            {
                Console.Error.WriteLine("Not a port: " + port);
                return 2;
            }

            Backend backend = new Backend(devMsgFile, broadcastFile, appVersion, appLink);

            HttpListener listener;
            try
            {
                listener = Listen(portNumber);
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("Cannot listen on port " + portNumber + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("Backend stand-in listening on http://localhost:" + portNumber + "/");

            Serve(listener, backend);
            Console.Error.WriteLine("The listener on port " + portNumber + " stopped");
            return 1;
        }

        /// <summary>
        /// Starts listening on the port under both names of the loopback address (the listener matches a request on its
        /// Host header); throws HttpListenerException when the port cannot be taken.
        /// </summary>
        public static HttpListener Listen(int _port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            listener.Prefixes.Add("http://localhost:" + _port + "/");
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Answers the listener's requests until it is stopped or fails. One request at a time: the game sends one at a
        /// time per queue, and the state needs no locking.
        /// </summary>
        public static void Serve(HttpListener _listener, Backend _backend)
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                serve(_backend, context);
            }
        }

        private static void serve(Backend _backend, HttpListenerContext _context)
        {
            Reply reply;
            Request request = null;
            try
            {
                request = Request.From(_context.Request);
                reply = _backend.Handle(request);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = Reply.Text(500, "ERR_INTERNAL");
            }

            // HttpListener sends a Date header with every answer; the game reads its clock offset from it.
            HttpListenerResponse response = _context.Response;
            byte[] body = Encoding.UTF8.GetBytes(reply.Body);
            try
            {
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is System.IO.IOException || e is ObjectDisposedException)
            {
                Console.Error.WriteLine("Answer not delivered: " + e.Message);
            }

            string action = request != null ? request.Get("action") : null;
            Console.WriteLine(_context.Request.HttpMethod + " " + _context.Request.Url.AbsolutePath + (action != null ? " " + action : "") + " -> " + reply.Status);
        }
    }
}
