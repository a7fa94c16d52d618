// Stand-in for the game's backend: /v2/facebook (BrabeMexFacebookService) and /v2/googleplay
// (BrabeMexGooglePlayService). No Facebook or Google account is linked to any player and no token can be checked here:
// info and sync answer the game's "not connected" error, connect answers 401 for an unknown session and otherwise
// that the token could not be validated, so the game links nothing and loads no cloud save.
namespace Server
{
    public class PlatformEndpoint
    {
        private Accounts accounts;
        private string notConnected;
        private string validationFailed;
        private string connectAction;

        public PlatformEndpoint(Accounts _accounts, string _notConnected, string _validationFailed, string _connectAction)
        {
            accounts = _accounts;
            notConnected = _notConnected;
            validationFailed = _validationFailed;
            connectAction = _connectAction;
        }

        public static PlatformEndpoint Facebook(Accounts _accounts)
        {
            return new PlatformEndpoint(_accounts, "ERR_FB_TOKEN_NOT_CONNECTED", "ERR_FB_TOKEN_VALIDATION_FAILED", "connect_v2");
        }

        public static PlatformEndpoint GooglePlay(Accounts _accounts)
        {
            return new PlatformEndpoint(_accounts, "ERR_GOOGLE_ID_NOT_CONNECTED", "ERR_GOOGLE_ID_VALIDATION_FAILED", "connect");
        }

        public Reply Handle(Request _request)
        {
            string action = _request.Get("action");
            if (action == "info" || action == "sync")
            {
                return Reply.BadRequest(notConnected);
            }
            if (action == connectAction)
            {
                if (accounts.BySession(_request.Get("sessionId")) == null)
                {
                    return Reply.Unauthorized();
                }
                return Reply.BadRequest(validationFailed);
            }
            return Reply.BadRequest("ERR_UNKNOWN_ACTION");
        }
    }
}
