// Stand-in for the game's backend: GET /v2/devmsg?sessionId=..., as BrabeMexDevMsgService polls it: the dev messages an
// operator queued (OperatorFile) for this player (an entry without "userId" is for everyone), without those the player
// has acknowledged (the game acknowledges one by uploading a DevMsg transaction with its id). An entry is
// {msgId, message, actions: [{type: "GiveDiamonds" or another DevMsgType name or number, payload: "<JSON text>"}]},
// optionally with userId and created (unix seconds; else when the file was written); payload may also be given as an
// object and goes out as its JSON text.
using System.Text.Json.Nodes;

namespace Server
{
    public class DevMsgEndpoint
    {
        private Accounts accounts;
        private OperatorFile file;

        public DevMsgEndpoint(Accounts _accounts, OperatorFile _file)
        {
            accounts = _accounts;
            file = _file;
        }

        public Reply Handle(Request _request)
        {
            Account account = accounts.BySession(_request.Get("sessionId"));
            if (account == null)
            {
                return Reply.Unauthorized();
            }

            JsonArray messages = new JsonArray();
            foreach (JsonNode entry in file.Messages())
            {
                JsonObject message = entry as JsonObject;
                if (message == null)
                {
                    continue;
                }
                string userId = (string)message["userId"];
                string msgId = (string)message["msgId"];
                if ((userId != null && userId != account.UserId) || msgId == null || account.State.DevMsgAcks.Contains(msgId))
                {
                    continue;
                }

                JsonArray actions = new JsonArray();
                if (message["actions"] is JsonArray given)
                {
                    foreach (JsonNode action in given)
                    {
                        JsonNode payload = action?["payload"];
                        actions.Add(new JsonObject
                        {
                            ["type"] = action?["type"]?.ToString(),
                            ["payload"] = payload == null ? "{}" : payload is JsonValue ? payload.ToString() : payload.ToJsonString(Json.WriteOptions)
                        });
                    }
                }
                messages.Add(new JsonObject
                {
                    ["created"] = message["created"] != null ? (int)message["created"] : file.Written(),
                    ["ack"] = 0,
                    ["msgId"] = msgId,
                    ["message"] = (string)message["message"] ?? string.Empty,
                    ["actions"] = actions
                });
            }
            return Reply.Json(new JsonObject { ["messages"] = messages });
        }
    }
}
