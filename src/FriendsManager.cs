/*
 * Turns friend-management messages from the BrabeMex message queue into transactions and keeps
 * user info prefetched for every related account. Initialize hooks onMQUpdated to the queue's
 * QueueUpdated event and runs it once right away. Each run reads the Friends_Mgmt messages and
 * routes each one by command byte to a handler. The handler parses the JSON payload and applies a
 * matching transaction keyed by sender and message id. The run then asks UserInfoManager for info
 * on all invite and friend ids and for suggestions. DataLoaded reports whether queue data has
 * arrived and every such id is cached.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor;
using aldetor.brabemex;
using TMPro;
using aldetor.ui;
using aldetor.transaction;
using aldetor.config;

namespace aldetor
{
    public class FriendsManager
    {
        static FriendsManager instance;

        /// <summary>
        /// Guards Initialize so the handler is subscribed only once; a second subscription would
        /// process every message twice per queue update.
        /// </summary>
        bool initialized = false;

        public FriendsManager()
        {}

        public static FriendsManager Instance {

            get {
                if (instance == null) {
                    instance = new FriendsManager();
                }
                return instance;
            }
        }

        public void Initialize()
        {
            if (!initialized) {
                initialized = true;

                BrabeMexMQService.Instance.QueueUpdated += onMQUpdated;
                // Runs once immediately so messages already in the queue before subscribing are
                // handled without waiting for the next QueueUpdated event.
                onMQUpdated();
            }
        }

        private void onMQUpdated()
        {
            List<BrabeMexMQService.MessageQueueMessage> msgs = BrabeMexMQService.Instance.GetMessages(MQCategory.Friends_Mgmt);
            for (int i = 0; i < msgs.Count; ++i) {
                BrabeMexMQService.MessageQueueMessage m = msgs[i];
                // Commands other than these four are ignored here.
                if (m.cmd == (byte) MQFriendsMgmtCmd.InviteAccepted) {
                    handleInviteAccepted(m);
                } else if (m.cmd == (byte) MQFriendsMgmtCmd.InviteDenied) {
                    handleInviteDenied(m);
                } else if (m.cmd == (byte) MQFriendsMgmtCmd.InviteAborted) {
                    handleInviteAborted(m);
                } else if (m.cmd == (byte) MQFriendsMgmtCmd.FriendshipCanceled) {
                    handleFriendshipCanceled(m);
                }
            }

            // Runs after every queue update, even one with no friend messages, so ids changed by
            // the transactions above get requested; UserInfoManager filters out ids that are
            // already cached.
            PrefetchFriendsData();
        }

        private void handleInviteAccepted(BrabeMexMQService.MessageQueueMessage _msg)
        {
            // When parsing yields null nothing is applied; the other three handlers follow the
            // same pattern with their own transaction type, passing the sender and the message id.
            InviteData data = JsonUtility.FromJson<InviteData>(_msg.data);
            if (data != null) {
                MQFriendsMgmtInviteAcceptedTransaction trx = new MQFriendsMgmtInviteAcceptedTransaction(data.sender, _msg.msgId);
                TransactionDBManager.Instance.ApplyTransaction(trx);
            }
        }

        private void handleInviteDenied(BrabeMexMQService.MessageQueueMessage _msg)
        {
            InviteData data = JsonUtility.FromJson<InviteData>(_msg.data);
            if (data != null) {
                MQFriendsMgmtInviteDeniedTransaction trx = new MQFriendsMgmtInviteDeniedTransaction(data.sender, _msg.msgId);
                TransactionDBManager.Instance.ApplyTransaction(trx);
            }
        }

        private void handleInviteAborted(BrabeMexMQService.MessageQueueMessage _msg)
        {
            InviteData data = JsonUtility.FromJson<InviteData>(_msg.data);
            if (data != null) {
                MQFriendsMgmtInviteAbortedTransaction trx = new MQFriendsMgmtInviteAbortedTransaction(data.sender, _msg.msgId);
                TransactionDBManager.Instance.ApplyTransaction(trx);
            }
        }

        private void handleFriendshipCanceled(BrabeMexMQService.MessageQueueMessage _msg)
        {
            InviteData data = JsonUtility.FromJson<InviteData>(_msg.data);
            if (data != null) {
                MQFriendsMgmtFriendshipCanceledTransaction trx = new MQFriendsMgmtFriendshipCanceledTransaction(data.sender, _msg.msgId);
                TransactionDBManager.Instance.ApplyTransaction(trx);
            }
        }

        public void PrefetchFriendsData()
        {
            // get all friends
            List<string> allFriends = TransactionDBManager.Instance.Inventory.friends.GetOutgoingInvites();
            // The list combines outgoing invites, incoming invites and friends in that order, so
            // an id present in more than one group appears more than once.
            allFriends.AddRange(TransactionDBManager.Instance.Inventory.friends.GetIncomingInvites());
            allFriends.AddRange(TransactionDBManager.Instance.Inventory.friends.GetFriends());

            UserInfoManager.Instance.RequestUserInfo(allFriends);
            UserInfoManager.Instance.RequestSuggestions();
        }

        public bool DataLoaded {
            get {
                // False until the queue service reports having received messages, whatever the
                // cache holds.
                if (!BrabeMexMQService.Instance.HasMessagesReceived) {
                    return false;
                }

                // get all friends
                List<string> allFriends = TransactionDBManager.Instance.Inventory.friends.GetOutgoingInvites();
                allFriends.AddRange(TransactionDBManager.Instance.Inventory.friends.GetIncomingInvites());
                allFriends.AddRange(TransactionDBManager.Instance.Inventory.friends.GetFriends());

                // With no invites or friends the list is empty and AreCached returns true, so only
                // the queue check decides.
                if (!UserInfoManager.Instance.AreCached(allFriends)) {
                    return false;
                }

                return true;
            }
        }
    }
}
