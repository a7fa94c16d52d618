// Stand-in for the game's backend: /v1/tracker track, as BrabeMexTrackingService sends it: up to ten tracking event
// JSONs joined by "##" (with a hash the stand-in does not check). The events are counted and dropped; the answer
// acknowledges the highest sequence number (seq) in the request, and the game then drops the events up to it. (The
// highest of the request, not of all requests: a new install counts its events from the start again.)
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class TrackerEndpoint
    {
        private Accounts accounts;

        public int EventsReceived;

        public TrackerEndpoint(Accounts _accounts)
        {
            accounts = _accounts;
        }

        public Reply Handle(Request _request)
        {
            Account account = accounts.BySession(_request.Get("sessionId"));
            if (account == null)
            {
                return Reply.Unauthorized();
            }
            if (_request.Get("action") != "track")
            {
                return Reply.BadRequest("ERR_UNKNOWN_ACTION");
            }

            int ackSeq = 0;
            string data = _request.Get("data") ?? string.Empty;
            foreach (string line in data.Split("##", StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    using (JsonDocument document = JsonDocument.Parse(line))
                    {
                        ackSeq = Math.Max(ackSeq, Json.Int(document.RootElement, "seq"));
                        EventsReceived++;
                    }
                }
                catch (JsonException)
                {
                    return Reply.BadRequest("ERR_VALIDATION");
                }
            }
            return Reply.Json(new JsonObject { ["ackSeq"] = ackSeq });
        }
    }
}
