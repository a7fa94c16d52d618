// Stand-in for the game's backend: /v2/auth, as BrabeMexUserService calls it (register, login_password).
using System.Text.Json.Nodes;

namespace Server
{
    public class AuthEndpoint
    {
        private Accounts accounts;

        public AuthEndpoint(Accounts _accounts)
        {
            accounts = _accounts;
        }

        public Reply Handle(Request _request)
        {
            switch (_request.Get("action"))
            {
                case "register":
                    Account account = accounts.Register();
                    return Reply.Json(new JsonObject { ["userId"] = account.UserId, ["password"] = account.Password });
                case "login_password":
                    string userId = _request.Get("userId");
                    string sessionId = accounts.Login(userId, _request.Get("password"));
                    if (sessionId == null)
                    {
                        return Reply.Text(401, "ERR_INVALID_CREDENTIALS");
                    }
                    return Reply.Json(new JsonObject { ["userId"] = userId, ["sessionId"] = sessionId });
            }
            return Reply.BadRequest("ERR_UNKNOWN_ACTION");
        }
    }
}
