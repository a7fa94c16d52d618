// Stand-in for the game's backend: /v2/appversion, as BrabeMexVersionService asks it. The stand-in knows of no release:
// it answers the version and store link given on the command line, by default 0.0.0, which is never newer than the
// game, so the game shows no update notice.
using System.Text.Json.Nodes;

namespace Server
{
    public class AppVersionEndpoint
    {
        private string version;
        private string link;

        public AppVersionEndpoint(string _version, string _link)
        {
            version = _version;
            link = _link;
        }

        public Reply Handle(Request _request)
        {
            return Reply.Json(new JsonObject { ["version"] = version, ["link"] = link });
        }
    }
}
