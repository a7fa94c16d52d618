// Stand-in for Unity's WWW: a real HTTP request (GET, form POST or raw POST) whose reply the game polls or yields on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    // The request starts in the constructor on a background task. isDone reads that task, so the
    // reply becomes visible to the game only when its own (main-thread) code looks at it.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static string backendUrl;
        private static bool backendUrlSet;

        private readonly Task<HttpResult> pending;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private Dictionary<string, string> headers;

        // Where requests to ".example" hosts go: scheme, host, port and an optional path prefix of the
        // server stand-in. Defaults to the BACKEND_URL environment variable (read at each request until
        // this is set). Not a Unity member.
        public static string BackendUrl
        {
            get { return backendUrlSet ? backendUrl : Environment.GetEnvironmentVariable("BACKEND_URL"); }
            set
            {
                backendUrl = value;
                backendUrlSet = true;
            }
        }

        public WWW(string url)
        {
            pending = HttpTransport.Start(HttpMethod.Get, url, null, null, cancel.Token);
        }

        // As Unity: the form goes out url-encoded as application/x-www-form-urlencoded.
        public WWW(string url, WWWForm form)
        {
            pending = HttpTransport.Start(HttpMethod.Post, url, form.Encode(), HttpTransport.FormContentType, cancel.Token);
        }

        // As Unity: raw bytes, still labelled application/x-www-form-urlencoded.
        public WWW(string url, byte[] postData)
        {
            pending = HttpTransport.Start(HttpMethod.Post, url, postData ?? new byte[0], HttpTransport.FormContentType, cancel.Token);
        }

        public bool isDone
        {
            get { return pending.IsCompleted; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        // Empty until done and after a connection failure. Otherwise every response header under
        // the name the server sent (looked up case-insensitively), plus "STATUS" holding a status
        // line such as "HTTP/1.1 200 OK", as Unity adds it.
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                if (!isDone)
                {
                    return new Dictionary<string, string>();
                }
                if (headers == null)
                {
                    HttpResult result = pending.Result;
                    Dictionary<string, string> filled = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    if (!result.Failed)
                    {
                        foreach (KeyValuePair<string, string> h in result.Headers)
                        {
                            filled[h.Key] = filled.ContainsKey(h.Key) ? filled[h.Key] + ", " + h.Value : h.Value;
                        }
                        filled["STATUS"] = "HTTP/1.1 " + result.StatusCode + " " + reasonPhrase(result);
                    }
                    headers = filled;
                }
                return headers;
            }
        }

        // The body decoded with the reply's charset (UTF-8 if none); "" until done or on failure.
        public string text
        {
            get
            {
                if (!isDone)
                {
                    return "";
                }
                HttpResult result = pending.Result;
                Encoding encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(result.Charset))
                {
                    try
                    {
                        encoding = Encoding.GetEncoding(result.Charset.Trim('"'));
                    }
                    catch (ArgumentException)
                    {
                        encoding = Encoding.UTF8;
                    }
                }
                return encoding.GetString(result.Body);
            }
        }

        // As Unity: a new 2x2 placeholder until done, null after a connection failure, otherwise a
        // new texture with the body loaded into it (LoadImage decides what a non-image gives).
        public Texture2D texture
        {
            get
            {
                if (!isDone)
                {
                    return new Texture2D(2, 2);
                }
                HttpResult result = pending.Result;
                if (result.Failed)
                {
                    return null;
                }
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(result.Body);
                return tex;
            }
        }

        // Aborts a request still running; it then ends as a connection failure.
        public void Dispose()
        {
            if (!pending.IsCompleted)
            {
                cancel.Cancel();
            }
        }

        // Unity's rule (WWWTranscoder.URLEncode): the UTF-8 bytes of s; a space becomes '+'; the
        // letters, digits and - _ . ~ * ( ) stay; every other byte (controls, non-ASCII and
        // @ & ; : < > = ? " ' / \ ! # % + $ , { } | ^ [ ] `) becomes '%' and two lower-case hex digits.
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            return Encoding.ASCII.GetString(UrlEncode(Encoding.UTF8.GetBytes(s)));
        }

        private const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        private const string hexDigits = "0123456789abcdef";

        internal static byte[] UrlEncode(byte[] input)
        {
            List<byte> output = new List<byte>(input.Length * 3);
            foreach (byte b in input)
            {
                if (b == (byte)' ')
                {
                    output.Add((byte)'+');
                }
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0)
                {
                    output.Add((byte)'%');
                    output.Add((byte)hexDigits[b >> 4]);
                    output.Add((byte)hexDigits[b & 15]);
                }
                else
                {
                    output.Add(b);
                }
            }
            return output.ToArray();
        }

        // The server's phrase, or the status code's name when the reply carries none (HTTP/2).
        private static string reasonPhrase(HttpResult result)
        {
            if (!string.IsNullOrEmpty(result.ReasonPhrase))
            {
                return result.ReasonPhrase;
            }
            return Enum.IsDefined(typeof(HttpStatusCode), result.StatusCode) ? ((HttpStatusCode)result.StatusCode).ToString() : "Unknown";
        }
    }
}
