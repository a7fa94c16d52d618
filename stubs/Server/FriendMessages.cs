// Stand-in for the game's backend: the friend and gift transactions a player uploads become messages in the other
// player's queue, which the game's FriendsManager and MailboxManager read (BrabeMexMQService): an invite, an accepted,
// denied or aborted invite, a cancelled friendship (category Friends_Mgmt, data {sender, receiver}) and a friend token
// gift (category Mailbox, data {sender, receiver, count}). A message to an unknown player is dropped.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class FriendMessages
    {
        private Accounts accounts;

        public FriendMessages(Accounts _accounts)
        {
            accounts = _accounts;
        }

        public void Post(Account _sender, int _cmd, JsonElement _transaction)
        {
            switch (_cmd)
            {
                case 67: // InviteFriend
                    send(_sender, _transaction, QueuedMessage.FriendsMgmt, QueuedMessage.Invite);
                    break;
                case 69: // AcceptFriendInvite
                case 80: // AcceptFriendInvite_v2
                    send(_sender, _transaction, QueuedMessage.FriendsMgmt, QueuedMessage.InviteAccepted);
                    break;
                case 70: // DenyFriendInvite
                case 81: // DenyFriendInvite_v2
                    send(_sender, _transaction, QueuedMessage.FriendsMgmt, QueuedMessage.InviteDenied);
                    break;
                case 73: // AbortFriendInvite: the invite is also taken out of the other player's queue
                    send(_sender, _transaction, QueuedMessage.FriendsMgmt, QueuedMessage.InviteAborted);
                    accounts.ById(Json.String(_transaction, "id"))?.Queue.RemoveAll(m => m.Category == QueuedMessage.FriendsMgmt && m.Cmd == QueuedMessage.Invite && m.Data.Contains(_sender.UserId));
                    break;
                case 75: // CancelFriendship
                    send(_sender, _transaction, QueuedMessage.FriendsMgmt, QueuedMessage.FriendshipCanceled);
                    break;
                case 77: // SendFriendGift
                    send(_sender, _transaction, QueuedMessage.Mailbox, QueuedMessage.FriendsTokenGift);
                    break;
            }
        }

        private void send(Account _sender, JsonElement _transaction, int _category, int _cmd)
        {
            Account receiver = accounts.ById(Json.String(_transaction, "id"));
            if (receiver == null)
            {
                return;
            }
            JsonObject data = new JsonObject { ["sender"] = _sender.UserId, ["receiver"] = receiver.UserId };
            if (_category == QueuedMessage.Mailbox)
            {
                data["count"] = Json.Int(_transaction, "co");
            }
            receiver.Enqueue(new QueuedMessage(receiver.UserId, _category, _cmd, data));
        }
    }
}
