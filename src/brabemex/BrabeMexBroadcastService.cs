/*
 * Keeps the broadcast messages from the backend that the player has not yet viewed. Initialize
 * registers checkBroadcastMessages as a periodic callback with BrabeMexService and also runs it at
 * once. Each check queues one request unless exclusive mode is on or a request is already in
 * flight. The response handler rebuilds the pending list from the unviewed messages and raises
 * BroadcastReceived when the list is not empty. MarkMessageViewed records the view in the
 * transaction database, so later fetches filter the message out, while IgnoreMessage only drops it
 * from memory.
 */
using System;
using System.Collections.Generic;
using aldetor.savegame;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.brabemex
{
	/**
	* Service to talk with BrabeMex backend server.
	* implements Singleton pattern.
	*/
	public class BrabeMexBroadcastService : ISaveGameDataManager
	{
		/// <summary>
		/// Created on first access of Instance.
		/// </summary>
		private static BrabeMexBroadcastService instance;
		/// <summary>
		/// Makes Initialize register the periodic callback only once.
		/// </summary>
		private bool initialized;

		/// <summary>
		/// Replaced as a whole on each 200 response and left as it is on any other status.
		/// </summary>
		private List<BroadcastMessage> pendingMessage = new List<BroadcastMessage>();
		/// <summary>
		/// Set when a request is queued and cleared in the response handler on every status, so
		/// periodic and manual pulls cannot stack requests.
		/// </summary>
		private bool requestActive = false;


		[Serializable]
		public class BroadcastMessageViewData
		{
			public bool Viewed;
		}

		[Serializable]
		public class SaveData_v01 : ISaveGameDataV2
		{
			public Dictionary<string, BroadcastMessageViewData> Views = new Dictionary<string, BroadcastMessageViewData>();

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
			public Dictionary<string, BroadcastMessageViewData> Views = new Dictionary<string, BroadcastMessageViewData>();

			public override int Version
			{
				get { return 2; }
			}

			public static SaveData_v02 Convert(object _obj)
			{
				// SaveData_v01.Convert is handed to the conversion helper as the converter for the
				// previous version.
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}


		private BrabeMexBroadcastService()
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

		public static BrabeMexBroadcastService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BrabeMexBroadcastService();
				}
				return instance;
			}
		}

		public void Initialize()
		{
			if (!initialized)
			{
				initialized = true;
				BrabeMexService.Instance.AddIntervall300Callback(checkBroadcastMessages);

				checkBroadcastMessages();
			}
		}

		public void PullBroadcastMessages()
		{
			checkBroadcastMessages();
		}


		private void checkBroadcastMessages()
		{
			if (!BrabeMexService.Instance.IsExclusiveMode && !requestActive)
			{
				requestActive = true;

				// Any platform other than the iPhone player reports "android", including the
				// editor.
				string platform = "android";
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					platform = "ios";
				}
				
				// Example: on iOS with application version 1.2 the path is
				// /v2/broadcast?platform=ios&version=1.2.
				string extension = "/v2/broadcast?platform=" + platform + "&version=" + Application.version;
				BrabeMexService.Instance.QueueRequest(extension, null, onBroadcastsReceived);
			}
		}

		public List<BroadcastMessage> PendingMessages
		{
			get { return pendingMessage; }
		}

		private void onBroadcastsReceived(int _status, string _text)
		{
			if (_status == 200)
			{
				BroadcastResponse response = JsonUtility.FromJson<BroadcastResponse>(_text);

				// Cleared before the refill, so messages the server no longer returns drop out.
				pendingMessage.Clear();
				for (int i = 0; i < response.messages.Count; i++)
				{
					var message = response.messages[i];
					// Messages already recorded as viewed in the transaction database are skipped.
					bool viewed = TransactionDBManager.Instance.Messages.broadcast.HasViewed(message.id);

					if (!viewed)
					{
						pendingMessage.Add(message);
					}
				}
            
			}

			requestActive = false;

			// Can also fire after a failed request, if messages from an earlier response are still
			// pending.
			if (pendingMessage.Count > 0 && BroadcastReceived != null)
			{
				BroadcastReceived();
			}
		}
		 
		public event Action BroadcastReceived;

		public void MarkMessageViewed(string _id)
		{
			ViewBroadcastTransaction transaction = new ViewBroadcastTransaction();
			transaction.AddMessage(_id);
			
			// Recording the view is what keeps this id out of later fetches.
			TransactionDBManager.Instance.ApplyTransaction(transaction);

			// Removes only the first entry with this id. An unknown id leaves the list unchanged.
			for (int i = 0; i < pendingMessage.Count; i++)
			{
				if (pendingMessage[i].id == _id)
				{
					pendingMessage.RemoveAt(i);
					break;
				}
			}
			
			
			saveState();
		}


		/// <summary>
		/// Nothing is recorded, so the next successful fetch adds the message again.
		/// </summary>
		public void IgnoreMessage(string _id)
		{
			for (int i = 0; i < pendingMessage.Count; i++)
			{
				if (pendingMessage[i].id == _id)
				{
					pendingMessage.RemoveAt(i);
					break;
				}
			}
		}

		
		[Serializable]
		public class BroadcastResponse
		{
			public List<BroadcastMessage> messages;
		}


		[Serializable]
		public class BroadcastMessage
		{
			public string id;
			public RemoteAssetBundleIdentifier bundleId;
			public string assetId;
		}
	}
}
