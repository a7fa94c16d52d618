// Stand-in for the game's backend: /v2/messagequeue get, as BrabeMexMQService pages through it. A page holds up to
// PageSize messages in id order; nextMsgId (the id the next page starts at) is sent only when another page exists, as
// the game pages for as long as it gets one. expired is the unix time before which messages are gone (7 days, the
// age at which the game lets invites and gifts expire); the game drops its records of handled messages older than that.
using System.Text.Json.Nodes;

namespace Server
{
    public class MessageQueueEndpoint
    {
        public const int PageSize = 50;
        public const int KeepSeconds = 7 * 24 * 60 * 60;

        private Accounts accounts;

        public MessageQueueEndpoint(Accounts _accounts)
        {
            accounts = _accounts;
        }

        public Reply Handle(Request _request)
        {
            if (_request.Get("action") != "get")
            {
                return Reply.BadRequest("ERR_UNKNOWN_ACTION");
            }
            Account account = accounts.BySession(_request.Get("sessionId"));
            if (account == null)
            {
                return Reply.Unauthorized();
            }

            int expired = Json.UnixNow() - KeepSeconds;
            account.Queue.RemoveAll(m => m.Created < expired);

            int start = 0;
            string from = _request.Get("nextMsgId");
            if (from != null)
            {
                start = account.Queue.FindIndex(m => string.CompareOrdinal(m.MsgId, from) >= 0);
                if (start < 0)
                {
                    start = account.Queue.Count;
                }
            }

            JsonArray messages = new JsonArray();
            int end = System.Math.Min(start + PageSize, account.Queue.Count);
            for (int i = start; i < end; i++)
            {
                messages.Add(account.Queue[i].ToJson());
            }

            JsonObject response = new JsonObject();
            if (end < account.Queue.Count)
            {
                response["nextMsgId"] = account.Queue[end].MsgId;
            }
            response["expired"] = expired;
            response["messages"] = messages;
            return Reply.Json(response);
        }
    }
}
