// Stand-in for the game's backend: GET /v2/broadcast?platform=...&version=..., as BrabeMexBroadcastService polls it
// (no session): the broadcasts an operator queued (OperatorFile), passed on as written, each
// {id, bundleId: {name, hash, crc}, assetId}; none without a file. The game leaves out those it has viewed.
using System.Text.Json.Nodes;

namespace Server
{
    public class BroadcastEndpoint
    {
        private OperatorFile file;

        public BroadcastEndpoint(OperatorFile _file)
        {
            file = _file;
        }

        public Reply Handle(Request _request)
        {
            return Reply.Json(new JsonObject { ["messages"] = file.Messages() });
        }
    }
}
