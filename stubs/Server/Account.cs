// Stand-in for the game's backend: one registered player, kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Server
{
    public class Account
    {
        public string UserId;
        public string Password;
        public int LastLogin;

        /// <summary>
        /// The transactions applied, oldest first, as the game uploaded them.
        /// </summary>
        public List<StoredTransaction> Transactions = new List<StoredTransaction>();

        /// <summary>
        /// The DB version after the last applied transaction (its db plus its increment); the next transaction must carry
        /// this as its db. 0 before the first one.
        /// </summary>
        public ulong LatestTransaction;

        public GameState State = new GameState();

        /// <summary>
        /// This player's message queue, ordered by message id.
        /// </summary>
        public List<QueuedMessage> Queue = new List<QueuedMessage>();

        /// <summary>
        /// The handle the game shows (BrabeMexUserService.UserHandle): the last eight characters of the id, split 4-4,
        /// here in lower case as the game sends it to impersonate.
        /// </summary>
        public string Handle
        {
            get { return UserId.Substring(UserId.Length - 8, 4) + "-" + UserId.Substring(UserId.Length - 4); }
        }

        /// <summary>
        /// As the game computes it for a suggestion request (UserInfoManager.RequestSuggestions); the permanent boost
        /// count is not derived here.
        /// </summary>
        public float Power
        {
            get { return State.HighestSector * 0.1f + State.Dimension * 0.1f; }
        }

        public void Enqueue(QueuedMessage _message)
        {
            int index = Queue.FindIndex(m => string.CompareOrdinal(m.MsgId, _message.MsgId) > 0);
            Queue.Insert(index < 0 ? Queue.Count : index, _message);
        }

        /// <summary>
        /// The profile the discover endpoints answer (UserInfoManager.SearchUserEntry). The ship lists are left out, so
        /// the game shows the defaults (rank 1, default parts, yellow).
        /// </summary>
        public JsonObject Profile()
        {
            return new JsonObject
            {
                ["userId"] = UserId,
                ["highestSector"] = State.HighestSector,
                ["power"] = Power,
                ["name"] = State.Name.Length > 0 ? State.Name : Handle.ToUpperInvariant(),
                ["lastLogin"] = LastLogin
            };
        }
    }
}
