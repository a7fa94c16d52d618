// Stand-in for the game's backend: /v2/savegame, as BrabeMexSavegameService would call it (its SyncFiles and
// GetSavegameMeta have no callers in the game). POST action=sync with a session id (a signed raw form body, whose
// signature is not checked here) answers the cloud save files, of which there are none, as nothing uploads any;
// GET ?fbToken=... answers that no Facebook account is connected.
using System.Text.Json.Nodes;

namespace Server
{
    public class SavegameEndpoint
    {
        private Accounts accounts;

        public SavegameEndpoint(Accounts _accounts)
        {
            accounts = _accounts;
        }

        public Reply Handle(Request _request)
        {
            if (_request.Method == "GET")
            {
                return Reply.BadRequest("ERR_FB_TOKEN_NOT_CONNECTED");
            }
            if (_request.Get("action") != "sync")
            {
                return Reply.BadRequest("ERR_UNKNOWN_ACTION");
            }
            if (accounts.BySession(_request.Get("sessionId")) == null)
            {
                return Reply.Unauthorized();
            }
            return Reply.Json(new JsonObject { ["files"] = new JsonArray() });
        }
    }
}
