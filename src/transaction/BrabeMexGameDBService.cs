/*
 * Uploads local transactions to the backend game database in batches and tracks the last
 * transaction id the server has acknowledged. Every 10-second interval tick, and whenever a
 * session id arrives, updateSyncStatus runs. It first fetches the server's last id, then sends up
 * to 20 newer transactions once 5 seconds have passed since the last send, or at once in fast sync
 * mode. A successful upload acknowledges transactions locally and chains another send while enough
 * remain. A validation error halts syncing until ClearValidationError or Reset. This error comes
 * from the server, from three straight unexpected-id replies, or from a server that is ahead of a
 * local database that cannot be reapplied. The class also passes through database-partition and
 * user-info requests, with results reported through events, and keeps a simple time accumulator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aldetor.brabemex;
using UnityEngine;

namespace aldetor.transaction
{
	public class BrabeMexGameDBService
	{
		private static BrabeMexGameDBService instance;

		/// <summary>
		/// Built up by AddTimePassed and handed out by SwapTimePassed.
		/// </summary>
		private float timePassed = 0f;
		
		private bool fastSyncMode = false;
		private bool hasValidationError = false;
		private bool initialized;
		private bool syncAllowed = true;


		public BrabeMexGameDBService()
		{
		}
		
		public static BrabeMexGameDBService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BrabeMexGameDBService();
				}
				return instance;
			}			
		}


		public float TimePassed
		{
			get { return timePassed; }
		}

		public void AddTimePassed(float _dt)
		{
			timePassed += _dt;
		}

		/// <summary>
		/// Amounts below 0.001 return 0 without resetting, so they keep adding up. Example: 0.0005
		/// stays stored, while 2.5 is returned and the total resets to 0.
		/// </summary>
		public float SwapTimePassed()
		{
			if (timePassed < 1e-3)
			{
				return 0;
			}

			float time = timePassed;
			timePassed = 0f;
			return time;
		}


		public bool FastSyncMode
		{
			get { return fastSyncMode; }
		}

		public void SetFastSyncMode(bool _val)
		{
			fastSyncMode = _val;

			// Turning the mode on triggers an immediate sync attempt. Turning it off just waits
			// for the next tick.
			if (fastSyncMode)
			{
				updateSyncStatus();
			}
		}

		public event Action ValidationError;
		public bool HasValidationError
		{
			get { return hasValidationError; }
		}

		public void ClearValidationError()
		{
			hasValidationError = false;
			invalidTransactionIdCounter = 0;
			// The default DateTime makes the next updateSyncStatus see a huge elapsed time and
			// send right away.
			lastTransactionSent = new DateTime();
		}

		private void setValidationError()
		{
			hasValidationError = true;
			if (ValidationError != null)
			{
				ValidationError();
			}
		}

		public void Initialize()
		{
			if (!initialized)
			{
				initialized = true;
				// Registers the periodic sync. Sending still waits for a session, and the session
				// event below starts it early.
				BrabeMexService.Instance.AddIntervall10Callback(updateSyncStatus);
				
				BrabeMexUserService.Instance.SessionIdReceived += onSessionIdreceived;
			}
		}

		private void onSessionIdreceived()
		{
			updateSyncStatus();
		}

		private void setRequest()
		{
			requestActive = true;
			lastRequest = DateTime.UtcNow;
		}

		private void clearRequest()
		{
			requestActive = false;
		}

		/// <summary>
		/// True when idle, or when the in-flight request is more than 120 seconds old, so a lost
		/// response cannot block syncing forever. Example: a request set 130 seconds ago no longer
		/// blocks.
		/// </summary>
		private bool canSendRequest()
		{
			return requestActive == false || DateTime.UtcNow.Subtract(lastRequest).TotalSeconds > 120.0f;
		}

		
		/// <summary>
		/// Starts at the default DateTime, so the first send is not delayed by the 5-second gap.
		/// </summary>
		private DateTime lastTransactionSent = new DateTime();
		private bool hasReceivedServerTransactionId = false;
		/// <summary>
		/// The server's latest acknowledged id. GetTransactions returns the transactions that come
		/// after it.
		/// </summary>
		private ulong lastServerTransactionId = 0;
		private bool requestActive = false;
		/// <summary>
		/// Counts consecutive ERR_UNEXPECTED_TRANSACTION_ID replies. Any 200 response resets it.
		/// </summary>
		private int invalidTransactionIdCounter;

		
		private DateTime lastRequest;

		public bool HasReceivedLastServerTransaction
		{
			get { return hasReceivedServerTransactionId; }
		}
		
		public ulong LastServerTransaction
		{
			get { return lastServerTransactionId; }
		}


		public bool SyncAllowed
		{
			get
			{
				return syncAllowed;
			}
		}

		public void StopSyncing()
		{
			// Blocks only sendTransactions. Fetching the last server id still runs.
			syncAllowed = false;
		}

		public void ResumeSyncing()
		{
			syncAllowed = true;
		}

		private void updateSyncStatus()
		{
			if (canSendRequest() && !HasValidationError)
			{
				if (!hasReceivedServerTransactionId)
				{
					retriveServerTransactionId();
				}
				else
				{
					double secondsSinceLastSent = DateTime.UtcNow.Subtract(lastTransactionSent).TotalSeconds;
					// A negative elapsed time, such as after the clock moves back, resets the send
					// time. This pass still uses the negative value, so it sends only in fast sync
					// mode.
					if (secondsSinceLastSent < 0)
					{
						lastTransactionSent = DateTime.UtcNow;
					}
				
				
					if (secondsSinceLastSent > 5 || FastSyncMode)
					{
						// At most 20 transactions newer than the server's last id are sent.
						List<TransactionV1> transactions = TransactionManager.Instance.GetTransactions(lastServerTransactionId, 20);
						sendTransactions(transactions);
					}
				}
			}
		}


		private void retriveServerTransactionId()
		{
			// Without a session nothing is queued and the id stays unreceived, so the next tick
			// tries again.
			if (canSendRequest() && BrabeMexUserService.Instance.HasSessionId)
			{
				setRequest();
				
				Dictionary<string, string> post = new Dictionary<string, string>();
				post.Add("action","getLastTransactionId");
				post.Add("sessionId", BrabeMexUserService.Instance.SessionId);
		
				BrabeMexService.Instance.QueueRequest("/v2/gamedb", post, onLastServerTransactionReceived);
			}
		}

		private void onLastServerTransactionReceived(int _code, string _text)
		{
			// The request lock is released first, on every status.
			clearRequest();
			
			if (_code == 401)
			{
				BrabeMexUserService.Instance.InvalidateSession();
			}
			else if (_code == 200)
			{
				LastServerTransactionResponse response = JsonUtility.FromJson<LastServerTransactionResponse>(_text);
				if (response != null)
				{
					lastServerTransactionId = response.latestTransaction.ULongValue;

					// If the server is ahead of the local acknowledgements and the local database
					// cannot be reapplied, syncing stops with the id still marked as unreceived.
					if (lastServerTransactionId > TransactionDBManager.Instance.LatestAckTransaction)
					{
						if (!TransactionDBManager.Instance.CanReapplyAcknowledgedDB(lastServerTransactionId))
						{
							setValidationError();
							return;
						}
					}

					hasReceivedServerTransactionId = true;
					
					// Goes straight into the first send attempt instead of waiting for the next
					// tick.
					updateSyncStatus();
				}
			}
		}

		private void sendTransactions(List<TransactionV1> _transactions)
		{
			// An empty list sends nothing and takes no lock.
			if (syncAllowed && canSendRequest() && BrabeMexUserService.Instance.HasSessionId && _transactions.Count > 0)
			{
				setRequest();
				
				StringBuilder builder = new StringBuilder();
				builder.Append("[");
				for (int i = 0; i < _transactions.Count; i++)
				{
					if (i > 0)
					{
						builder.Append(",");
					}

					builder.Append(_transactions[i].ToJson());
				}		
				builder.Append("]");

				Debug.Log(builder);
				Dictionary<string, string> post = new Dictionary<string, string>();
				post.Add("action","applyTransactions");
				post.Add("sessionId", BrabeMexUserService.Instance.SessionId);
				post.Add("transactions", builder.ToString());
		
				BrabeMexService.Instance.QueueRequest("/v2/gamedb", post, onApplyTransactionResponse);

		
			}
		}

		private void onApplyTransactionResponse(int _code, string _text)
		{
			clearRequest();
			// Stamped on every response, errors included, so the next regular send waits 5
			// seconds.
			lastTransactionSent = DateTime.UtcNow;
			
			if (_code == 401)
			{
				BrabeMexUserService.Instance.InvalidateSession();
			}
			else if (_code == 400 && _text.Contains("ERR_VALIDATION"))
			{
				setValidationError();
			}
			else if (_code == 400 && _text.Contains("ERR_UNEXPECTED_TRANSACTION_ID"))
			{
				invalidTransactionIdCounter++;
				// The third straight unexpected-id reply stops syncing. A 200 in between resets
				// the count to 0.
				if (invalidTransactionIdCounter >= 3)
				{
					setValidationError();
				}
			}
			else if (_code == 200)
			{
				invalidTransactionIdCounter = 0;
				LastServerTransactionResponse response = JsonUtility.FromJson<LastServerTransactionResponse>(_text);
				if (response != null)
				{
					ulong lastId = response.latestTransaction.ULongValue;
					// The local acknowledgements are updated before the ids are compared below.
					TransactionDBManager.Instance.ApplyAckTransactions(lastId);
					lastServerTransactionId = lastId;

					if (lastServerTransactionId > TransactionDBManager.Instance.LatestAckTransaction)
					{
						Debug.Log("Last server id: " + lastServerTransactionId + "  local: " + TransactionDBManager.Instance.LatestAckTransaction);
						// The server has transactions that aren't known to the local database.
						// There are 3 cases worth considering:
						//
						// 1. The transactions in the DB are irrelevant.
						//    In this case, they can be removed and be reloaded from the server.
						//    This is the case if, for example  you switched the phone and only left
						//    irrelevant stuff in the local database.
						//    This is also the case if only achievements were applied.
						//
						// 2. The transactions in the DB are relevant, but are only exchanged rewards.
						//    In this case, these can be discarded because exchange rewards are user-
						//    bound, hence they are already applied to the server.
						//
						// 3. The transactions in the DB are relevant and contain relevant content.
						//    In this case, the user has to decide which transaction set to sync.
						//    Since they cannot be currently reapplied on the server, resetting the
						//    local db would generate an endless sync.

						if (!TransactionDBManager.Instance.CanReapplyAcknowledgedDB(lastServerTransactionId))
						{
							// Current local database cannot get archived and reset.
							setValidationError();
							return;
						}
					}
				}

				List<TransactionV1> transactions = TransactionManager.Instance.GetTransactions(lastServerTransactionId, 20);
				// Chains a send only with at least 5 pending transactions, or in fast mode.
				// Example: with 3 pending, the next interval tick sends them after the 5-second
				// gap. With 20 pending, they go out at once.
				if (transactions.Count >= 5 || FastSyncMode)
				{
					sendTransactions(transactions);
				}
			}
		}

		[Serializable]
		public class LastServerTransactionResponse
		{
			public jsonlong latestTransaction;
		}


		#region get db

		public event Action<int, string> DBPartitionRetrieved;
				
		/// <summary>
		/// No parsing happens here. DBPartitionRetrieved receives the raw status and body.
		/// </summary>
		public void RetrieveDB(string _authType, string _token, string _partitionId)
		{
			var post = new Dictionary<string, string>();
			post.Add("action", "getDB");
			post.Add("authType", _authType);
			post.Add("token", _token);
			post.Add("partitionId", _partitionId);
			
			BrabeMexService.Instance.QueueRequest("/v2/gamedb", post, onDBRetrieved);
		}

		private void onDBRetrieved(int _code, string _text)
		{
			if (DBPartitionRetrieved != null)
			{
				DBPartitionRetrieved(_code, _text);
			}
		}
		
		#endregion


		/// <summary>
		/// Forces the server id to be fetched again. fastSyncMode, syncAllowed and
		/// lastTransactionSent stay unchanged.
		/// </summary>
		public void Reset()
		{
			hasReceivedServerTransactionId = false;
			lastServerTransactionId = 0;

			timePassed = 0f;
			invalidTransactionIdCounter = 0;
			hasValidationError = false;

			requestActive = false;
			// Stamping the request time means the 120-second timeout counts from this reset.
			lastRequest = DateTime.UtcNow;
		}

		public void RetriveMetaDataWithFacebook(string _fbToken)
		{
			var post = new Dictionary<string, string>();
			post.Add("action", "infoFB");
			post.Add("token", _fbToken);
			
			BrabeMexService.Instance.QueueRequest("/v2/gamedb", post, onUserInfoRetrieved);
		}

		public void RetriveMetaDataWithGoogle(string _googleToken)
		{
			var post = new Dictionary<string, string>();
			post.Add("action", "infoGoogle");
			post.Add("token", _googleToken);
			
			BrabeMexService.Instance.QueueRequest("/v2/gamedb", post, onUserInfoRetrieved);
		}

		[Serializable]
		public class InfoResponse
		{
			public jsonlong dbId;
			public int highestSector;
			public int dimension;
			public string userId;
		}
		
		public event Action<InfoResponse> OnUserInfo;
		
		/// <summary>
		/// Subscribers get the parsed info on a 200 response and null on any other status.
		/// </summary>
		private void onUserInfoRetrieved(int _status, string _text)
		{
			Debug.Log("Game info response: " + _status + " " + _text);
		 
		 	if(_status == 200) {
				InfoResponse infoResponse = JsonUtility.FromJson<InfoResponse>(_text);

				if (OnUserInfo != null)
				{
					OnUserInfo(infoResponse);
				}
			}
			else
			{
				if (OnUserInfo != null)
				{
					OnUserInfo(null);
				}
				
			}		 	
		}		
	}
}
