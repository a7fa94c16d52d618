// Stand-in for the game's backend: one HTTP request as the endpoints read it (route, query, form fields).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Server
{
    public class Request
    {
        public string Method;

        /// <summary>
        /// The path from the version segment on, e.g. "/v2/gamedb" for "/live/v2/gamedb": the game's base URLs end in an
        /// environment segment (/live or /test), and BACKEND_URL may add a prefix of its own.
        /// </summary>
        public string Route;

        public NameValueCollection Query;

        /// <summary>
        /// The form fields of a POST body (application/x-www-form-urlencoded, as WWWForm and the signed raw bodies are
        /// written); empty for a GET.
        /// </summary>
        public NameValueCollection Form;

        public static Request From(HttpListenerRequest _request)
        {
            Request request = new Request();
            request.Method = _request.HttpMethod;
            request.Route = routeOf(_request.Url.AbsolutePath);
            request.Query = HttpUtility.ParseQueryString(_request.Url.Query);

            string body = string.Empty;
            if (_request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(_request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
            }
            request.Form = HttpUtility.ParseQueryString(body);
            return request;
        }

        private static string routeOf(string _path)
        {
            string[] segments = _path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i] == "v1" || segments[i] == "v2")
                {
                    return "/" + string.Join("/", segments, i, segments.Length - i);
                }
            }
            return _path;
        }

        /// <summary>
        /// A form field, or the query parameter of that name (devmsg sends its session id in the query).
        /// </summary>
        public string Get(string _name)
        {
            string value = Form[_name];
            if (value == null)
            {
                value = Query[_name];
            }
            return value;
        }
    }
}
