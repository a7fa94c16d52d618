/*
 * Polls a server message queue page by page and keeps the last complete result per category.
 * checkMessages starts or continues a request, and onMessagesReceived merges each page into
 * retrievingMessages. It then either requests the next page or, on the final one, swaps the set
 * into cachedMessages, prunes expired transaction records and raises QueueUpdated. GetMessages
 * reads only cachedMessages and hides messages already recorded in the transaction database.
 * Initialize starts the polling once, and ResetCachedData drops all paging state.
 */
using System;
using System.Collections.Generic;
using aldetor;
using aldetor.brabemex;
using UnityEngine;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;

namespace aldetor {
	public class BrabeMexMQService {
		
		[Serializable]
		public class MessageQueueMessage {
			public string userId;
			public string msgId;
			public MQCategory category;
			public int cmd;
			public string data;

			private DateTime cachedTimestamp;
			private bool timestampCached;
			/// <summary>
			/// Parses the msgId prefix before the first underscore as Unix seconds, so "123_a"
			/// yields FromUnixtime(123). With no underscore or a non-integer prefix it falls back
			/// to FromUnixtime(0). The value is computed only once, so a later change to msgId is
			/// not reflected.
			/// </summary>
			public DateTime Timestamp {
				get {
					if (!timestampCached) {
						cachedTimestamp = DateTimeUtil.FromUnixtime (0);
						int underscoreIndex = msgId.IndexOf ("_");
						int timestamp = 0;
						if (underscoreIndex >= 0) {
							string timestampString = msgId.Substring (0, underscoreIndex);
							if (int.TryParse (timestampString, out timestamp)) {
								cachedTimestamp = DateTimeUtil.FromUnixtime (timestamp);
							}
						}
						timestampCached = true;
					}
					return cachedTimestamp;
				}
			}
		}

		[Serializable]
		public class MessageQueueGetResponse {
			public string nextMsgId;
			public int expired;
			public List<MessageQueueMessage> messages = new List<MessageQueueMessage>();
		}

		private static BrabeMexMQService instance = null;
		private bool initialized = false;

		/// <summary>
		/// Replaced as a whole only when a final page arrives, so GetMessages sees either a
		/// complete fetch or an empty cache.
		/// </summary>
		private Dictionary<MQCategory, Dictionary<string, MessageQueueMessage>> cachedMessages = new Dictionary<MQCategory, Dictionary<string, MessageQueueMessage>>();
		private Dictionary<MQCategory, Dictionary<string, MessageQueueMessage>> retrievingMessages = new Dictionary<MQCategory, Dictionary<string, MessageQueueMessage>>();
		private string nextMessageId = null;
		private bool requestActive = false;
		private DateTime lastRequest;
		private DateTime messagesReceivedTimestamp;
		private bool hasMessagesReceived = false;
		public event Action QueueUpdated;

		public static BrabeMexMQService Instance {
			get {
				if (instance == null) {
					instance = new BrabeMexMQService ();
				}
				return instance;
			}
		}

		public void Initialize() {
			if (!initialized) {
				initialized = true;
				checkMessages ();
				BrabeMexService.Instance.AddIntervall10Callback (new Action(checkMessages));
			}
		}

		public void ResetCachedData() {
			nextMessageId = null;
			requestActive = false;
			cachedMessages.Clear ();
			retrievingMessages.Clear ();
			hasMessagesReceived = false;
		}

		public List<MessageQueueMessage> GetMessages(MQCategory _category) {
			List<MessageQueueMessage> messages = new List<MessageQueueMessage> ();
			MQMessages transactions = TransactionDBManager.Instance.MQMessages;
			// An unknown category yields an empty list. Messages whose msgId is already in
			// MQMessages are left out, and the rest are ordered oldest first by their msgId
			// timestamp. List.Sort is unstable, so messages with equal timestamps have no fixed
			// order.
			if (cachedMessages.ContainsKey (_category)) {
				foreach (var item in cachedMessages[_category]) {
					MessageQueueMessage message = item.Value;
					if (!transactions.Contains (message.msgId)) {
						messages.Add (item.Value);
					}
				}
			}
			messages.Sort (delegate(MessageQueueMessage m1, MessageQueueMessage m2) {
				return m1.Timestamp.CompareTo (m2.Timestamp);
			});
			return messages;
		}

		public DateTime MessagesreceivedTimestamp { 
			get {
				return messagesReceivedTimestamp;
			}
		}

		public bool HasMessagesReceived {
			get {
				return hasMessagesReceived;
			}
		}

		public void checkMessages() {
			if (BrabeMexUserService.Instance.HasSessionId) {
				// After a complete fetch, polls are skipped for 10 minutes; a fetch that is still
				// paging is not held back by this.
				if (nextMessageId == null && hasMessagesReceived) {
					if (DateTime.UtcNow.Subtract (MessagesreceivedTimestamp).TotalMinutes < 10) {
						return;
					}
				}
				// A request still marked active blocks new ones, but after 120 seconds it is
				// treated as lost and a new one is sent.
				if (!requestActive || DateTime.UtcNow.Subtract (lastRequest).TotalSeconds > 120) {
					requestActive = true;
					lastRequest = DateTime.UtcNow;
					Dictionary<string, string> parameters = new Dictionary<string, string> ();
					parameters.Add ("action", "get");
					parameters.Add ("sessionId", BrabeMexUserService.Instance.SessionId);
					if (nextMessageId != null) {
						parameters.Add ("nextMsgId", nextMessageId);
					} else {
						// Starting from the first page discards partial pages left by an
						// interrupted fetch.
						retrievingMessages = new Dictionary<MQCategory, Dictionary<string, MessageQueueMessage>>();
					}
					BrabeMexService.Instance.QueueRequest ("/v2/messagequeue", parameters, new Action<int, string>(onMessagesReceived));
				}
			}
		}
		private void onMessagesReceived(int _code, string _text) {
			// Cleared first so the follow-up page request below is not blocked. On a non-200 code
			// or an unparsable body nothing else changes, and the next poll retries from the same
			// cursor.
			requestActive = false;
			if (_code == 200) {
				MessageQueueGetResponse response = JsonUtility.FromJson<MessageQueueGetResponse> (_text);
				if (response != null) {
					for (int i = 0; i < response.messages.Count; ++i) {
						MessageQueueMessage message = response.messages [i];
						if(!retrievingMessages.ContainsKey(message.category)) {
							retrievingMessages.Add(message.category, new Dictionary<string, MessageQueueMessage>());
						}
						// A msgId repeated within a category keeps the last copy received.
						if (retrievingMessages[message.category].ContainsKey (message.msgId)) {
							retrievingMessages [message.category] [message.msgId] = message;
						} else {
							retrievingMessages [message.category].Add (message.msgId, message);
						}
					}
					nextMessageId = response.nextMsgId;
					if (nextMessageId != null) {
						// Requests the next page at once instead of waiting for the next poll.
						checkMessages ();
					} else {
						cachedMessages = retrievingMessages;
						retrievingMessages = new Dictionary<MQCategory, Dictionary<string, MessageQueueMessage>>();
						hasMessagesReceived = true;
						messagesReceivedTimestamp = DateTime.UtcNow;
						// Uses the final page's expired value to drop older stored message
						// records, but only when some exist.
						if (TransactionDBManager.Instance.MQMessages.HasBefore (response.expired)) {
							RemoveExpiredMQMessagesTransaction transaction = new RemoveExpiredMQMessagesTransaction (response.expired);
							TransactionDBManager.Instance.ApplyTransaction (transaction);
						}
						if (QueueUpdated != null) {
							QueueUpdated ();
						}
					}
				}
			}
		}
	}
}
