// Stand-in for the game's backend: /v2/discover over the players the server knows, as UserInfoManager (query, suggest)
// and FriendsListInviteUI (search) call it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class DiscoverEndpoint
    {
        public const int MaxSuggestions = 10;
        public const int MaxSearchResults = 20;

        private Accounts accounts;

        public DiscoverEndpoint(Accounts _accounts)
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
            switch (_request.Get("action"))
            {
                case "query":
                    return query(_request.Get("query"));
                case "suggest":
                    return suggest(account, _request.Get("power"));
                case "search":
                    return search(_request.Get("query"));
            }
            return Reply.BadRequest("ERR_UNKNOWN_ACTION");
        }

        /// <summary>
        /// The profiles of the known players among the ids, a JSON array of strings.
        /// </summary>
        private Reply query(string _ids)
        {
            JsonArray result = new JsonArray();
            try
            {
                using (JsonDocument document = JsonDocument.Parse(_ids ?? string.Empty))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Array)
                    {
                        return Reply.BadRequest("ERR_VALIDATION");
                    }
                    foreach (JsonElement id in document.RootElement.EnumerateArray())
                    {
                        Account user = id.ValueKind == JsonValueKind.String ? accounts.ById(id.GetString()) : null;
                        if (user != null)
                        {
                            result.Add(user.Profile());
                        }
                    }
                }
            }
            catch (JsonException)
            {
                return Reply.BadRequest("ERR_VALIDATION");
            }
            return Reply.Json(new JsonObject { ["result"] = result });
        }

        /// <summary>
        /// Other players, not yet friends or invited, nearest in power first. The game writes the power with
        /// float.ToString() in the device's culture, so a decimal comma is read as a point.
        /// </summary>
        private Reply suggest(Account _account, string _power)
        {
            float power;
            float.TryParse((_power ?? "0").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out power);

            List<Account> candidates = new List<Account>();
            foreach (Account user in accounts.All)
            {
                if (user != _account && !_account.State.IsFriendOrInvited(user.UserId))
                {
                    candidates.Add(user);
                }
            }
            candidates.Sort((a, b) => Math.Abs(a.Power - power).CompareTo(Math.Abs(b.Power - power)));

            JsonArray users = new JsonArray();
            for (int i = 0; i < candidates.Count && i < MaxSuggestions; i++)
            {
                users.Add(candidates[i].UserId);
            }
            return Reply.Json(new JsonObject { ["users"] = users });
        }

        /// <summary>
        /// Players whose name, id or handle (with or without its dash) contains the text, ignoring case.
        /// </summary>
        private Reply search(string _text)
        {
            string text = (_text ?? string.Empty).Trim();
            JsonArray result = new JsonArray();
            if (text.Length > 0)
            {
                foreach (Account user in accounts.All)
                {
                    if (result.Count >= MaxSearchResults)
                    {
                        break;
                    }
                    if (contains(user.State.Name, text) || contains(user.UserId, text) || contains(user.Handle, text) || contains(user.Handle.Replace("-", ""), text))
                    {
                        result.Add(user.Profile());
                    }
                }
            }
            return Reply.Json(new JsonObject { ["result"] = result });
        }

        private static bool contains(string _value, string _text)
        {
            return _value != null && _value.IndexOf(_text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
