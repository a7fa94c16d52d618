/*
 * Caches profile data for other users fetched from the BrabeMex discover endpoint, and fetches
 * friend suggestions. RequestUserInfo drops ids with a fresh cache entry and queues queries of at
 * most five ids on a dedicated network queue. onQueryCallback stores each returned entry with a
 * UTC timestamp, and an entry counts as missing again after an hour. RequestSuggestions sends a
 * power score, and onSuggestCallback stores the result as a transaction, so suggestions live in
 * the transaction inventory rather than in this cache. SearchUserEntry decodes per-ship key/value
 * lists, with typed defaults for missing keys.
 */
using System;
using System.Text;
using System.Collections.Generic;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    public class UserInfoManager
    {
        static UserInfoManager instance;

        private Dictionary<string, CachedUserEntry> userCache = new Dictionary<string, CachedUserEntry>();
        private List<string> suggestedUsers = new List<string>();

        /// <summary>
        /// Created in the constructor and registered with NetworkQueueManager, so every request
        /// from this manager goes through the same queue.
        /// </summary>
        private NetworkQueue networkQueue;

        private TimeSpan timeout = TimeSpan.FromHours(1);
        private bool isWaitingForSuggestions = false;
        private DateTime lastSuggestedUpdate;

        public UserInfoManager()
        {
            networkQueue = new NetworkQueue(BrabeMexService.BrabeMexURL);
            NetworkQueueManager.Instance.AddQueue(networkQueue);
        }

        public static UserInfoManager Instance {
            get {
                if (instance == null) {
                    instance = new UserInfoManager();
                }
                return instance;
            }
        }

        private bool isCached(string _userId)
        {
            // An entry that exists but is older than its one-hour timeout counts as uncached, so
            // it is fetched again.
            return (userCache.ContainsKey(_userId) && !userCache[_userId].Expired);
        }

        private List<string> filterUncached(List<string> _userIds)
        {
            List<string> filtered = new List<string>();
            for (int i = 0; i < _userIds.Count; ++i) {
                if (!isCached(_userIds[i])) {
                    filtered.Add(_userIds[i]);
                }
            }
            return filtered;
        }

        public void RequestUserInfo(List<string> _userIds)
        {
            // Empty input returns at once, which also ends the batching recursion below.
            if (_userIds.Count == 0) {
                return;
            }

            // Without a session the request reschedules itself each frame with the same list until
            // a session id exists; no filtering happens until then.
            if (!BrabeMexUserService.Instance.HasSessionId) {
                // wait for login and try again next frame
                TimeManager.Instance.OnNextFrame(delegate() {
                    RequestUserInfo(_userIds);
                });
                return;
            }

            // Cache entries only appear when responses arrive, so ids already queued but not yet
            // answered are queried again by a second call.
            List<string> usersToQuery = filterUncached(_userIds);
            if (usersToQuery.Count > 0) {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "query");
                dict.Add("sessionId", BrabeMexUserService.Instance.SessionId);

                // max 5 user queries at once allowed
                StringBuilder sb = new StringBuilder();
                sb.Append("[");
                for (int i = 0; i < Mathf.Min(5, usersToQuery.Count); ++i) {
                    if (i > 0) {
                        sb.Append(",");
                    }
                    // Builds a JSON array string; for example, ids a and b give ["a","b"].
                    sb.Append("\"" + usersToQuery[i] + "\"");
                }
                sb.Append("]");
                dict.Add("query", sb.ToString());
                networkQueue.QueueRequest("/v2/discover", dict, onQueryCallback);

                // if still more, process remaining users as well
                if (usersToQuery.Count > 5) {
                    // Worked case: 12 uncached ids queue 5, recurse with 7, queue 5 more, recurse
                    // with 2 and queue those 2; each recursive call re-filters the remainder
                    // against the cache first.
                    usersToQuery.RemoveRange(0, 5);
                    RequestUserInfo(usersToQuery);
                }
            }
        }

        private void onQueryCallback(int _code, string _text)
        {
            // Non-200 responses are dropped, leaving those ids uncached so a later request tries
            // them again.
            if (_code == 200) {
                SearchUserResponse response = JsonUtility.FromJson<SearchUserResponse>(_text);
                if (response != null) {
                    for (int i = 0; i < response.result.Count; ++i) {
                        SearchUserEntry res = response.result[i];

                        CachedUserEntry cEntry = new CachedUserEntry();
                        cEntry.User = res;
                        cEntry.Timestamp = DateTime.UtcNow;

                        // Existing entries are replaced, which also renews the timestamp of an
                        // expired entry.
                        if (userCache.ContainsKey(res.userId)) {
                            userCache[res.userId] = cEntry;
                        } else {
                            userCache.Add(res.userId, cEntry);
                        }
                    }
                }
            }
        }

        public bool SuggestedUsersAreUpdated {
            get {
                // Uses local DateTime.Now, the same clock onSuggestCallback uses when storing
                // suggestions.
                return TransactionDBManager.Instance.Inventory.friends.suggested.IsUpToDate(DateTime.Now);
            }
        }

        public List<string> SuggestedFriends {
            get {
                return TransactionDBManager.Instance.Inventory.friends.suggested.SuggestedFriends;
            }
        }

        public void RequestSuggestions()
        {
            if (SuggestedUsersAreUpdated) {
                return;
            }

            // Set even when there is no session; in that case no request is sent and this method
            // schedules no retry.
            isWaitingForSuggestions = true;

            if (BrabeMexUserService.Instance.HasSessionId) {
                // compute "power" of active account
                float power = TransactionDBManager.Instance.Statistics.progress.HighestSector * 0.1f;
                power += TransactionDBManager.Instance.Statistics.progress.Dimension * 0.1f;
                power += TransactionDBManager.Instance.ShipData.boosts.PermanentBoostCount * 0.1f;

                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "suggest");
                dict.Add("sessionId", BrabeMexUserService.Instance.SessionId);
                dict.Add("power", power.ToString());

                networkQueue.QueueRequest("/v2/discover", dict, onSuggestCallback);
            }
        }

        private void onSuggestCallback(int _code, string _text)
        {
            // Cleared before the status check, so a failed request also ends the waiting state.
            isWaitingForSuggestions = false;
            if (_code == 200) {
                SuggestUserResponse response = JsonUtility.FromJson<SuggestUserResponse>(_text);
                if (response != null) {
                    // Timestamped with local time to match the DateTime.Now check in
                    // SuggestedUsersAreUpdated.
                    CacheSuggestedFriendsTransaction trx = new CacheSuggestedFriendsTransaction(DateTime.Now, response.users);
                    TransactionDBManager.Instance.ApplyTransaction(trx);
                }
            }
        }

        public bool AreCached(List<string> _userIds)
        {
            // An empty list counts as fully cached.
            for (int i = 0; i < _userIds.Count; ++i) {
                string user = _userIds[i];
                if (!isCached(user)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null for unknown or expired ids, even though an expired entry is still in the
        /// dictionary.
        /// </summary>
        public SearchUserEntry GetUserInfo(string _userId)
        {
            if (isCached(_userId)) {
                return userCache[_userId].User;
            }
            return null;
        }

        public void SortByPower(List<string> _users)
        {
            _users.Sort(delegate (string _u1, string _u2) {
                SearchUserEntry user1 = GetUserInfo(_u1);
                SearchUserEntry user2 = GetUserInfo(_u2);
                float p1 = 0f;
                float p2 = 0f;
                if (user1 != null) {
                    p1 = user1.power;
                }
                if (user2 != null) {
                    p2 = user2.power;
                }
                // The arguments are swapped to sort by descending power, and users without fresh
                // info count as power 0; for example, powers 3, unknown and 5 sort to 5, 3,
                // unknown.
                return p2.CompareTo(p1);
            });
        }

        #region inner classes

        [System.Serializable]
        public class SearchUserResponse {
            public List<SearchUserEntry> result = new List<SearchUserEntry>();
        }

        [System.Serializable]
        public class SearchUserEntry {
            public string userId = null;
            public int highestSector = 0;
            public float power = 0f;
            public string fbId = null;
            public string name = null;
            public int lastLogin = 0;

            [SerializeField]
            private List<jsonStringInt> shipUpgrades = new List<jsonStringInt>();
            [SerializeField]
            private List<jsonStringString> shipTechs = new List<jsonStringString>();
            [SerializeField]
            private List<jsonStringInt> shipBoosts = new List<jsonStringInt>();
            [SerializeField]
            private List<jsonStringString> shipParts = new List<jsonStringString>();
            [SerializeField]
            private List<jsonStringInt> shipFragments = new List<jsonStringInt>();
            [SerializeField]
            private List<jsonStringInt> shipStyles = new List<jsonStringInt>();

            /// <summary>
            /// Linear scan that returns the first entry whose key parses to _search; entries with
            /// non-numeric keys are skipped, and when nothing matches _val stays 0 and false is
            /// returned.
            /// </summary>
            private bool find(List<jsonStringInt> _list, int _search, out int _val)
            {
                _val = 0;
                int key = 0;
                for (int i = 0; i < _list.Count; ++i) {
                    if (int.TryParse(_list[i].k, out key)) {
                        if (key == _search) {
                            _val = _list[i].v;
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Same lookup for string values; when nothing matches _val stays null.
            /// </summary>
            private bool find(List<jsonStringString> _list, int _search, out string _val)
            {
                _val = null;
                int key = 0;
                for (int i = 0; i < _list.Count; ++i) {
                    if (int.TryParse(_list[i].k, out key)) {
                        if (key == _search) {
                            _val = _list[i].v;
                            return true;
                        }
                    }
                }
                return false;
            }

            public int GetUpgrade(ShipPropertyType _type)
            {
                int rank = 0;
                if (find(shipUpgrades, (int) _type, out rank)) {
                    return rank;
                }
                return 1; // lowest rank by default
            }

            public string GetTech(int _slot)
            {
                string tech = null;
                if (find(shipTechs, _slot, out tech)) {
                    return tech;
                }
                return null;
            }

            public int GetBoost(BoostType _type)
            {
                int val = 0;
                if (find(shipBoosts, (int) _type, out val)) {
                    return val;
                }
                return 0;
            }

            public string GetShipPart(ShipPartType _type)
            {
                string part = null;
                if (find(shipParts, (int) _type, out part)) {
                    return part;
                }
                // A missing part falls back to ShipPartManager's default for that type rather than
                // null.
                return ShipPartManager.Instance.GetDefaultPartId(_type);
            }

            public int GetShipFragments(ShipPartType _type)
            {
                int fragments = 0;
                if (find(shipFragments, (int) _type, out fragments)) {
                    return fragments;
                }
                return 0;
            }

            public ShipColorStyle GetShipStyle(ShipPartType _type)
            {
                int style = 0;
                if (find(shipStyles, (int) _type, out style)) {
                    return (ShipColorStyle) style;
                }
                // A missing style defaults to Yellow; a stored number is cast straight to
                // ShipColorStyle.
                return ShipColorStyle.Yellow;
            }
        }

        [System.Serializable]
        public class SuggestUserResponse {
            public List<string> users = new List<string>();
        }

        /// <summary>
        /// Pairs a fetched entry with the UTC time it was stored, which Expired measures against.
        /// </summary>
        public class CachedUserEntry {
            public SearchUserEntry User;
            public DateTime Timestamp;

            private TimeSpan timeout = TimeSpan.FromHours(1);

            public bool Expired {
                get {
                    // Expired only when strictly more than one hour has passed since Timestamp;
                    // for example, 59 minutes is fresh and 61 minutes is expired.
                    return (DateTime.UtcNow.Subtract(Timestamp).CompareTo(timeout) > 0);
                }
            }
        }

        #endregion
    }
}
