/*
 * Builds the player's mailbox from the message-queue service: token gifts come from the Mailbox
 * category and friend requests from Friends_Mgmt, where aborts cancel requests. Initialize
 * subscribes to queue updates once and rebuilds right away. Each rebuild clears and refills the
 * entry list, sorts it by timestamp, asks UserInfoManager to prefetch the senders and raises
 * NewMessagesReceived. Readers skip entries whose IDs are in TransactionDBManager's MQMessages,
 * and the unread state compares the newest entry's ID prefix with a marker set by
 * MarkMessagesSeen.
 */
using System;
using System.Collections.Generic;
using aldetor.transaction;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Created on the first access of Instance and then held by the static field.
    /// </summary>
    public class MailboxManager
    {
        private static MailboxManager instance;

        private bool initialized;

        private List<MailboxObj> mailboxEntries = new List<MailboxObj>();

        /// <summary>
        /// Holds the integer ID prefix of the newest entry at the last MarkMessagesSeen; it starts
        /// at 0 and is kept in memory.
        /// </summary>
        private int highestSeenMessageId = 0;

        public event Action NewMessagesReceived;

        /// <summary>
        /// Base for mailbox entries. SetMsgId copies the ID and timestamp from the queue message,
        /// and subclasses supply UserId from their deserialized fields.
        /// </summary>
        public abstract class MailboxObj
        {
            protected string msgId;

            protected DateTime timestamp;

            public abstract string UserId { get; }

            public void SetMsgId(BrabeMexMQService.MessageQueueMessage _msg)
            {
                msgId = _msg.msgId;
                timestamp = _msg.Timestamp;
            }

            public string MessageId
            {
                get
                {
                    return msgId;
                }
            }

            public DateTime Timestamp
            {
                get
                {
                    return timestamp;
                }
            }
        }

        [Serializable]
        public class FriendsTokenGift : MailboxObj
        {
            #pragma warning disable 0649
            public string sender;
            public string receiver;
            public int count = 0;
            #pragma warning restore 0649
            public override string UserId
            {
                get
                {
                    return sender;
                }
            }
        }

        [Serializable]
        public class FriendRequest : MailboxObj
        {
            #pragma warning disable 0649
            public string sender;
            public string receiver;
            #pragma warning restore 0649
            public override string UserId
            {
                get
                {
                    return sender;
                }
            }
        }

        /// <summary>
        /// The data shape of an abort message; only sender is read.
        /// </summary>
        [Serializable]
        public class SimpleSenderReceiverBlob
        {
            #pragma warning disable 0649
            public string sender;
            public string receiver;
            #pragma warning restore 0649
        }

        public static MailboxManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MailboxManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Repeated calls subscribe only once but rebuild every time, so a later call works as a
        /// manual refresh.
        /// </summary>
        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                BrabeMexMQService.Instance.QueueUpdated += onMQUpdated;
            }

            onMQUpdated();
        }

        /// <summary>
        /// Builds a new list on each access, so adding to or removing from the result does not
        /// change mailboxEntries.
        /// </summary>
        public List<MailboxObj> Messages
        {
            get
            {
                List<MailboxObj> filteredEntries = new List<MailboxObj>();

                for (int i = 0; i < mailboxEntries.Count; i++)
                {
                    if (!TransactionDBManager.Instance.MQMessages.Contains(mailboxEntries[i].MessageId))
                    {
                        filteredEntries.Add(mailboxEntries[i]);
                    }
                }

                return filteredEntries;
            }
        }

        /// <summary>
        /// Counts the same entries that Messages would return, without building the list.
        /// </summary>
        public int MessageCount
        {
            get
            {
                int count = 0;

                for (int i = 0; i < mailboxEntries.Count; i++)
                {
                    if (!TransactionDBManager.Instance.MQMessages.Contains(mailboxEntries[i].MessageId))
                    {
                        count++;
                    }
                }

                return count;
            }
        }
        private void onMQUpdated()
        {
            // Rebuilt from scratch on each queue update; in the Mailbox category only cmd 1
            // becomes an entry, and other commands are ignored.
            mailboxEntries.Clear();

            List<BrabeMexMQService.MessageQueueMessage> mailboxMessages = BrabeMexMQService.Instance.GetMessages(MQCategory.Mailbox);

            for (int i = 0; i < mailboxMessages.Count; i++)
            {
                BrabeMexMQService.MessageQueueMessage queueMsg = mailboxMessages[i];

                if (queueMsg.cmd == 1)
                {
                    FriendsTokenGift tokenGift = JsonUtility.FromJson<FriendsTokenGift>(queueMsg.data);
                    tokenGift.SetMsgId(queueMsg);
                    mailboxEntries.Add(tokenGift);
                }
            }

            List<BrabeMexMQService.MessageQueueMessage> friendsMgmtMessages = BrabeMexMQService.Instance.GetMessages(MQCategory.Friends_Mgmt);


            // Senders whose requests were aborted earlier in this pass, in queue order. Example
            // for one sender: request then abort leaves no entry; request, abort, request keeps
            // only the last request; abort then request keeps that request.
            List<string> abortedFriendRequests = new List<string>();

            for (int i = 0; i < friendsMgmtMessages.Count; i++)
            {
                BrabeMexMQService.MessageQueueMessage queueMsg = friendsMgmtMessages[i];

                if (queueMsg.cmd == 1)
                {
                    FriendRequest friendRequest = JsonUtility.FromJson<FriendRequest>(queueMsg.data);
                    friendRequest.SetMsgId(queueMsg);

                    // A request after an abort replaces the aborted one from the same sender.
                    if (abortedFriendRequests.Remove(friendRequest.UserId))
                    {
                        mailboxEntries.RemoveAll(_e => _e.GetType() == typeof(FriendRequest) && _e.UserId == friendRequest.UserId);
                    }

                    // A request is kept only when no request from the same sender is already
                    // listed and the sender is not in the friends inventory, so the earliest
                    // request in queue order wins.
                    bool receivedMultipleRequests = false;

                    for (int j = 0; j < mailboxEntries.Count; j++)
                    {
                        if (mailboxEntries[j].GetType() == typeof(FriendRequest) && mailboxEntries[j].UserId == friendRequest.UserId)
                        {
                            receivedMultipleRequests = true;
                            break;
                        }
                    }

                    bool areFriends = TransactionDBManager.Instance.Inventory.friends.IsFriend(friendRequest.UserId);

                    if (!receivedMultipleRequests && !areFriends)
                    {
                        mailboxEntries.Add(friendRequest);
                    }
                }
                else if (queueMsg.cmd == 2)
                {
                    Debug.Log("Abort: " + queueMsg.data);
                    SimpleSenderReceiverBlob abortMsg = JsonUtility.FromJson<SimpleSenderReceiverBlob>(queueMsg.data);

                    // A null parse result is skipped, so that abort has no effect.
                    if (abortMsg != null)
                    {
                        Debug.Log("Aborted: " + abortMsg.sender);

                        if (!abortedFriendRequests.Contains(abortMsg.sender))
                        {
                            abortedFriendRequests.Add(abortMsg.sender);
                        }
                    }
                }
            }

            //When aborted remove request from the entry list
            for (int i = mailboxEntries.Count - 1; i >= 0; i--)
            {
                if (mailboxEntries[i].GetType() == typeof(FriendRequest) && abortedFriendRequests.Contains(mailboxEntries[i].UserId))
                {
                    mailboxEntries.RemoveAt(i);
                }
            }

            // Sorted ascending by timestamp so the last entry is the newest, which
            // getLastMessageTimestamp relies on.
            mailboxEntries.Sort((_m1, _m2) => { return _m1.Timestamp.CompareTo(_m2.Timestamp); });

            // Prefetch is requested before listeners are notified, on every rebuild.
            PrefetchMailboxUserData();
            NotifyNewMessages();
        }

        /// <summary>
        /// Collects the sender IDs of all entries, including those that Messages filters out; null
        /// IDs are skipped and duplicates are kept.
        /// </summary>
        private List<string> getMailboxUserData()
        {
            List<string> result = new List<string>();

            for (int i = 0; i < mailboxEntries.Count; i++)
            {
                string userId = mailboxEntries[i].UserId;

                if (userId != null)
                {
                    result.Add(userId);
                }
            }

            return result;
        }

        public void PrefetchMailboxUserData()
        {
            List<string> usersToPrefetch = getMailboxUserData();
            UserInfoManager.Instance.RequestUserInfo(usersToPrefetch);
        }

        /// <summary>
        /// True only after the queue service has received messages and UserInfoManager reports
        /// every mailbox sender as cached.
        /// </summary>
        public bool DataLoaded
        {
            get
            {
                if (!BrabeMexMQService.Instance.HasMessagesReceived)
                {
                    return false;
                }

                List<string> mailboxusersData = getMailboxUserData();

                if (!UserInfoManager.Instance.AreCached(mailboxusersData))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Parses the text before the first underscore in the newest entry's MessageId. No entries,
        /// no underscore, or a prefix that is not an int all give 0. Example: "12345_abc" gives
        /// 12345.
        /// </summary>
        private int getLastMessageTimestamp()
        {
            if (mailboxEntries.Count > 0)
            {
                MailboxObj lastMailboxEntry = mailboxEntries[mailboxEntries.Count - 1];
                int idx = lastMailboxEntry.MessageId.IndexOf("_");
                int timestamp = 0;

                if (idx >= 0)
                {
                    string timestampStr = lastMailboxEntry.MessageId.Substring(0, idx);

                    if (int.TryParse(timestampStr, out timestamp))
                    {
                        return timestamp;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Raising the event here lets listeners such as LevelNotifications drop the mailbox entry,
        /// since the marker now equals the newest prefix and HasNewMessages is false.
        /// </summary>
        public void MarkMessagesSeen()
        {
            highestSeenMessageId = getLastMessageTimestamp();
            NotifyNewMessages();
        }

        /// <summary>
        /// Only the newest entry is compared. With the marker at its initial 0, an empty mailbox
        /// gives false, and entries filtered out by MQMessages still count.
        /// </summary>
        public bool HasNewMessages
        {
            get
            {
                return getLastMessageTimestamp() > highestSeenMessageId;
            }
        }

        /// <summary>
        /// Raised after every rebuild and every MarkMessagesSeen, whether or not anything changed;
        /// the null check covers the case of no subscribers.
        /// </summary>
        private void NotifyNewMessages()
        {
            if (NewMessagesReceived != null)
            {
                NewMessagesReceived();
            }
        }

    }
}
