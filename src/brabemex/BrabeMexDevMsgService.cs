/*
 * Fetches developer messages for the current session from the backend and keeps those the
 * transaction database has not yet recorded as acknowledged. Callers take them in order with
 * GetNextDevMessage and hand each one to ProcessDevMsgActions. That method runs every action
 * through its registered IDevMsg handler into a single transaction, removes the message and
 * applies the transaction. Initialize schedules periodic checks and, if no session exists yet,
 * waits once for SessionIdReceived. A 401 response invalidates the user session. TryMigrateState
 * copies acknowledgements from the legacy save file into a migration transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aldetor.DevMsg;
using aldetor.savegame;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.brabemex
{
	/**
	* Service to talk with BrabeMex backend server.
	* implements Singleton pattern.
	*/
	public class BrabeMexDevMsgService : ISaveGameDataManager
	{
		private static BrabeMexDevMsgService instance;

		private bool initialized;
		
		/// <summary>
		/// Holds the messages from the latest successful fetch that were not yet acknowledged.
		/// GetNextDevMessage reads the head of this list.
		/// </summary>
		private List<DevMsgGetResultEntry> pendingDevMessages = new List<DevMsgGetResultEntry>();
		/// <summary>
		/// Stops overlapping fetches. It is cleared in the response handler on every status.
		/// </summary>
		private bool requestActive = false;

		[Serializable]
		public class SaveData_v01 : ISaveGameDataV2
		{
			/// <summary>
			/// TryMigrateState copies each of these message ids into the migration transaction.
			/// </summary>
			public List<string> PendingAcks = new List<string>();
			
			public override int Version
			{
				get { return 1; }
			}

			public static SaveData_v01 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}
		}

		[Serializable]
		public class SaveData_v02 : SaveGameDataV3
		{
			public List<string> PendingAcks = new List<string>();

			public override int Version
			{
				get { return 2; }
			}

			public static SaveData_v02 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}
		
		private BrabeMexDevMsgService()
		{
			restoreState();
		}

		public static SaveData_v02 ConvertSaveGame(object _obj)
		{
			return SaveData_v02.Convert(_obj);
		}

		public bool supportsRefresh()
		{
			return true;
		}

		public void RefreshData()
		{
			restoreState();
		}

		public void SaveData()
		{
			saveState();
		}
		
		private void restoreState()
		{
		}

		private SaveGameDataV3 getSaveGame()
		{
			return null;
		}
		
		private void saveState()
		{
		}

		public void TryMigrateState()
		{
			// Runs only while the legacy MF_DEVMSG file exists and the migration is unrecorded.
			// The file is marked deleted only once the transaction is applied.
			if (!TransactionDBManager.Instance.Statistics.migration.IsMigrated("MF_DEVMSG") && SaveGameUtil.ExistsFile("MF_DEVMSG"))
			{
				SaveGameDataV3 existingData = SaveGameManager.Instance.GetState(this);
				// The stored state is brought to the version 2 layout before its acknowledgements
				// are read.
				SaveData_v02 data = ConvertSaveGame(existingData);

				MigrateDevMsgTransaction transaction = new MigrateDevMsgTransaction();

				foreach (var ack in data.PendingAcks)
				{
					transaction.AddDevMsg(ack);
				}
				
				// If the transaction cannot be applied, the file is not marked, so a later call
				// retries the migration.
				if (TransactionDBManager.Instance.CanApply(transaction))
				{
					TransactionDBManager.Instance.ApplyTransaction(transaction);
					SaveGameUtil.MarkFileDeleted("MF_DEVMSG");
				}
			}
		}

		public static BrabeMexDevMsgService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BrabeMexDevMsgService();
				}
				return instance;
			}
		}

		[Serializable]
		public class DevMsgGetResponse
		{
			public List<DevMsgGetResultEntry> messages;
		}

		[Serializable]
		public class DevMsgAckResponse
		{
			public string msgId;
		}

		public event Action DevMsgReceived;

		public bool HasPendingDevMessages
		{
			get { return pendingDevMessages.Count > 0; }
		}
		
		/// <summary>
		/// Returns the head without removing it, or null when nothing is pending. Only
		/// ProcessDevMsgActions removes entries.
		/// </summary>
		public DevMsgGetResultEntry GetNextDevMessage()
		{
			if (pendingDevMessages.Count > 0)
			{
				return pendingDevMessages[0];
			}

			return null;
		}

		private void checkMessages()
		{
			// Without a session no request is made. Initialize relies on SessionIdReceived for the
			// first fetch in that case.
			if (!BrabeMexService.Instance.IsExclusiveMode && BrabeMexUserService.Instance.HasSessionId && !requestActive)
			{
				requestActive = true;
				string extension = "/v2/devmsg?sessionId=" + BrabeMexUserService.Instance.SessionId;
				BrabeMexService.Instance.QueueRequest(extension, null, onGetDevMsgResponse);
			}
		}

		private void onGetDevMsgResponse(int _status, string _text)
		{
			if (_status == 200)
			{
				DevMsgGetResponse response = JsonUtility.FromJson<DevMsgGetResponse>(_text);

				// On success the whole list is replaced.
				pendingDevMessages.Clear();
				for (int i = 0; i < response.messages.Count; i++)
				{
					DevMsgGetResultEntry message = response.messages[i];

					// isPendingAck is true for ids the transaction database records as
					// acknowledged, so those messages are skipped.
					if (!isPendingAck(message.msgId))
					{
						pendingDevMessages.Add(message);
					}
				}
            
			}

			// The session is invalidated, and the pending list stays as it was.
			if (_status == 401)
			{
				BrabeMexUserService.Instance.InvalidateSession();
			}
			
			requestActive = false;

			// Can fire with messages kept from an earlier fetch when this request failed.
			if (pendingDevMessages.Count > 0 && DevMsgReceived != null)
			{
				DevMsgReceived();
			}
		}
		
		public void ProcessDevMsgActions(DevMsgGetResultEntry _message)
		{			
			// One transaction, tied to the message id, collects the changes from all actions of
			// this message.
			DevMsgTransaction_v3 transaction = new DevMsgTransaction_v3(_message.msgId, true);

			for (int i = 0; i < _message.actions.Count; i++)
			{
				// Try to find the proper handler for this message.
				IDevMsg msg = DevMsgRegistry.Get(_message.actions[i].type);

				// Action types with no registered handler are skipped. The message is still
				// removed and its transaction is still applied.
				if (msg != null)
				{
					msg.FromJson(_message.actions[i].payload);
					msg.Apply(transaction);
				}
			}

			// Matching is by msgId, so a message that is not in the list removes nothing but still
			// has its transaction applied.
			int removeIndex = -1;
			for (int i = 0; i < pendingDevMessages.Count; i++)
			{
				if (pendingDevMessages[i].msgId == _message.msgId)
				{
					removeIndex = i;
					break;
				}
			}

			if (removeIndex >= 0)
			{
				pendingDevMessages.RemoveAt(removeIndex);
			}

			// Applied only after every handler has added its changes.
			TransactionDBManager.Instance.ApplyTransaction(transaction);
		}

		private bool isPendingAck(string _msgId)
		{
			return TransactionDBManager.Instance.Messages.devMessages.hasAckedMsgId(_msgId);
		}

		public void Initialize()
		{
			if (!initialized)
			{
				initialized = true;
				// Registered even without a session, because checkMessages itself skips until a
				// session exists.
				BrabeMexService.Instance.AddIntervall60Callback(checkMessages);

				if (BrabeMexUserService.Instance.HasSessionId)
				{
					checkMessages();
				}
				else
				{
					BrabeMexUserService.Instance.SessionIdReceived += onSessionIdReceived;
				}
			}
		}

		private void onSessionIdReceived()
		{
			// Unsubscribes first, so later session ids do not trigger extra fetches through this
			// handler.
			BrabeMexUserService.Instance.SessionIdReceived -= onSessionIdReceived;
			checkMessages();
		}
	}
}
