// Stand-in for the game's backend: one answer, a status and a body (a JSON object, or an error text that the game
// compares as it is, e.g. "ERR_FB_TOKEN_NOT_CONNECTED").
using System.Text.Json.Nodes;

namespace Server
{
    public class Reply
    {
        public int Status;
        public string Body;
        public string ContentType;

        public static Reply Json(JsonObject _body)
        {
            return new Reply { Status = 200, Body = _body.ToJsonString(Server.Json.WriteOptions), ContentType = "application/json; charset=utf-8" };
        }

        public static Reply Text(int _status, string _text)
        {
            return new Reply { Status = _status, Body = _text, ContentType = "text/plain; charset=utf-8" };
        }

        /// <summary>
        /// The session id is missing or unknown (sessions live as long as the server runs); the game logs in again.
        /// </summary>
        public static Reply Unauthorized()
        {
            return Text(401, "ERR_INVALID_SESSION");
        }

        public static Reply BadRequest(string _error)
        {
            return Text(400, _error);
        }
    }
}
