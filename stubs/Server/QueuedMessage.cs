// Stand-in for the game's backend: one message in a player's message queue, as BrabeMexMQService.MessageQueueMessage
// reads it. The id is "<unix seconds>_<guid>": the game sorts on it and reads its age (and the 7-day expiry of
// invites and gifts) from the part before the underscore.
using System;
using System.Text.Json.Nodes;

namespace Server
{
    public class QueuedMessage
    {
        /// <summary>
        /// MQCategory: Friends_Mgmt = 1, Mailbox = 2.
        /// </summary>
        public const int FriendsMgmt = 1;
        public const int Mailbox = 2;

        /// <summary>
        /// MQFriendsMgmtCmd in category Friends_Mgmt.
        /// </summary>
        public const int Invite = 1;
        public const int InviteAborted = 2;
        public const int InviteAccepted = 3;
        public const int InviteDenied = 4;
        public const int FriendshipCanceled = 5;

        /// <summary>
        /// MQMailboxCmd in category Mailbox.
        /// </summary>
        public const int FriendsTokenGift = 1;

        public string UserId;
        public string MsgId;
        public int Created;
        public int Category;
        public int Cmd;

        /// <summary>
        /// The payload as a JSON text, which the game parses again: {sender, receiver} and, for a gift, count.
        /// </summary>
        public string Data;

        public QueuedMessage(string _userId, int _category, int _cmd, JsonObject _data)
        {
            Created = Json.UnixNow();
            UserId = _userId;
            MsgId = Created + "_" + Guid.NewGuid().ToString("N");
            Category = _category;
            Cmd = _cmd;
            Data = _data.ToJsonString(Json.WriteOptions);
        }

        public JsonObject ToJson()
        {
            return new JsonObject
            {
                ["userId"] = UserId,
                ["msgId"] = MsgId,
                ["category"] = Category,
                ["cmd"] = Cmd,
                ["data"] = Data
            };
        }
    }
}
