// Stand-in for the game's backend: /v2/gamedb, as BrabeMexGameDBService and SyncDownContext call it: the last
// transaction id, uploading transactions, downloading the DB partitions for a restore, the account info for a
// Facebook or Google account, and the debug impersonation.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class GameDbEndpoint
    {
        private Accounts accounts;
        private FriendMessages friendMessages;

        public GameDbEndpoint(Accounts _accounts, FriendMessages _friendMessages)
        {
            accounts = _accounts;
            friendMessages = _friendMessages;
        }

        public Reply Handle(Request _request)
        {
            switch (_request.Get("action"))
            {
                case "getLastTransactionId":
                    return withSession(_request, latestTransaction);
                case "applyTransactions":
                    return withSession(_request, delegate(Account _account) { return applyTransactions(_account, _request.Get("transactions")); });
                case "getDB":
                    return getDB(_request);
                case "infoFB":
                    return Reply.BadRequest("ERR_FB_TOKEN_NOT_CONNECTED");
                case "infoGoogle":
                    return Reply.BadRequest("ERR_GOOGLE_ID_NOT_CONNECTED");
                case "impersonate":
                    return withSession(_request, delegate(Account _account) { return impersonate(_request.Get("userHandle")); });
            }
            return Reply.BadRequest("ERR_UNKNOWN_ACTION");
        }

        private Reply withSession(Request _request, System.Func<Account, Reply> _handler)
        {
            Account account = accounts.BySession(_request.Get("sessionId"));
            if (account == null)
            {
                return Reply.Unauthorized();
            }
            return _handler(account);
        }

        private Reply latestTransaction(Account _account)
        {
            return Reply.Json(new JsonObject { ["latestTransaction"] = Json.Long(_account.LatestTransaction) });
        }

        /// <summary>
        /// The batch is a JSON array of transaction JSONs, oldest first. Each must carry as its db the version the one
        /// before it leads to (the first: the server's latest), or nothing of the batch is applied and the answer is
        /// ERR_UNEXPECTED_TRANSACTION_ID; text that is not such an array answers ERR_VALIDATION.
        /// </summary>
        private Reply applyTransactions(Account _account, string _transactions)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(_transactions ?? string.Empty);
            }
            catch (JsonException)
            {
                return Reply.BadRequest("ERR_VALIDATION");
            }

            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Array)
                {
                    return Reply.BadRequest("ERR_VALIDATION");
                }

                ulong expected = _account.LatestTransaction;
                List<JsonElement> batch = new List<JsonElement>();
                foreach (JsonElement transaction in document.RootElement.EnumerateArray())
                {
                    if (!Json.Has(transaction, "cmd") || !Json.Has(transaction, "db"))
                    {
                        return Reply.BadRequest("ERR_VALIDATION");
                    }
                    if (Json.ULong(transaction, "db") != expected)
                    {
                        return Reply.BadRequest("ERR_UNEXPECTED_TRANSACTION_ID");
                    }
                    expected += GameState.Increment(Json.Int(transaction, "cmd"), transaction);
                    batch.Add(transaction);
                }

                foreach (JsonElement transaction in batch)
                {
                    int cmd = Json.Int(transaction, "cmd");
                    _account.Transactions.Add(new StoredTransaction
                    {
                        Cmd = cmd,
                        Db = Json.ULong(transaction, "db"),
                        Ts = (long)Json.ULong(transaction, "ts"),
                        GameVersion = Json.String(transaction, "gv"),
                        GameHash = Json.String(transaction, "gh"),
                        Json = transaction.GetRawText()
                    });
                    _account.State.Apply(cmd, transaction);
                    friendMessages.Post(_account, cmd, transaction);
                }
                _account.LatestTransaction = expected;
            }
            return latestTransaction(_account);
        }

        /// <summary>
        /// One partition per request: ship, inventory, tutorial, statistics, messages, mqMessages (all at the server's
        /// latest version, which the game takes as its DB id) and user (the credentials). Only a session can be
        /// checked here; a Facebook or Google token belongs to no account.
        /// </summary>
        private Reply getDB(Request _request)
        {
            switch (_request.Get("authType"))
            {
                case "facebook":
                    return Reply.BadRequest("ERR_FB_TOKEN_NOT_CONNECTED");
                case "google":
                    return Reply.BadRequest("ERR_GOOGLE_ID_NOT_CONNECTED");
            }

            Account account = accounts.BySession(_request.Get("token"));
            if (account == null)
            {
                return Reply.Unauthorized();
            }

            string partitionId = _request.Get("partitionId");
            switch (partitionId)
            {
                case "user":
                    return Reply.Json(new JsonObject { ["partitionId"] = "user", ["userId"] = account.UserId, ["password"] = account.Password });
                case "ship":
                case "inventory":
                case "tutorial":
                case "statistics":
                case "messages":
                case "mqMessages":
                    return Reply.Json(account.State.Partition(partitionId, account.LatestTransaction));
            }
            return Reply.BadRequest("ERR_UNKNOWN_PARTITION");
        }

        private Reply impersonate(string _userHandle)
        {
            Account account = accounts.ByHandle(_userHandle);
            if (account == null)
            {
                return Reply.Text(404, "ERR_USER_NOT_FOUND");
            }
            return Reply.Json(new JsonObject { ["userId"] = account.UserId, ["handle"] = account.Handle, ["password"] = account.Password });
        }
    }
}
