/*
 * Links the signed-in Facebook account to the backend user. When Facebook reports a login, an
 * "info" request with the token goes to /v2/facebook. If the server says the token is not
 * connected, a connect_v2 request carrying the session id follows, and its success repeats the
 * info request. A successful info response stores the connected user id and its meta values. If
 * that id differs from the game's user id, user data is fetched from BrabeMexGameDBService, and
 * the answer sets IsGameDBUser, adds HighestSector and Dimension to the meta values and raises
 * AccountConflict. SyncFiles posts a sync request and hands the file list, or null, to a one-time
 * callback.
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
	public class BrabeMexFacebookService
	{
		private static BrabeMexFacebookService instance;

		private bool initialized;
		/// <summary>
		/// Null until an info response with a user id arrives. A logout leaves it unchanged,
		/// because onSignInstatusChanged acts only while logged in.
		/// </summary>
		private string connectedUserId;
		/// <summary>
		/// Refilled on each successful info response, then extended with HighestSector and
		/// Dimension on the conflict path.
		/// </summary>
		private Dictionary<string, string> connectUserMeta = new Dictionary<string, string>();
		/// <summary>
		/// Set only in InstanceOnOnUserInfo.
		/// </summary>
		private bool isGameDBUser = false;
		
		[Serializable]
		public class KeyValue
		{
			public string key;
			public string val;
		}

		[Serializable]
		public class InfoResponse
		{
			public string userId;
			/// <summary>
			/// A list of key/value pairs, because Unity's JsonUtility cannot deserialize a
			/// Dictionary.
			/// </summary>
			public List<KeyValue> meta = new List<KeyValue>();
		}

		[Serializable]
		public class SaveGameData
		{
			public string fileId;
			public string data;
			public long playtime;
			public string gameVersion;
		}

		[Serializable]
		public class SyncResponse
		{
			public List<SaveGameData> files;
		}
		
		public BrabeMexFacebookService()
		{
		}

		public static BrabeMexFacebookService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BrabeMexFacebookService();
				}
				return instance;
			}
		}

		public void Initialize()
		{
			if (!initialized)
			{
				initialized = true;

				FacebookManager.Instance.SignInStatusChanged += onSignInstatusChanged;

				// Handles a login that already exists when Initialize runs.
				if (FacebookManager.Instance.IsLoggedIn)
				{
					onSignInstatusChanged();
				}
			}
		}

		/**
		 * UserId will be set after valid access token has been set.
		 * Will start as null.
		 */
		public string ConnectedUserId => connectedUserId;

		/// <summary>
		/// Returns null for keys the server did not send.
		/// </summary>
		public string GetConnctedUserMeta(string _key)
		{
			if (connectUserMeta.ContainsKey(_key))
			{
				return connectUserMeta[_key];
			}

			return null;
		}

		public bool IsGameDBUser => isGameDBUser;
		
		private bool hasAccountConflict;
		public bool HasAccountConflict => hasAccountConflict;
		public event Action AccountConflict;

		private void setAccountConflict()
		{
			hasAccountConflict = true;

			// The event fires on every call, even when a conflict is already flagged.
			if (AccountConflict != null)
			{
				AccountConflict();
			}
		}


		public void ClearAccountConflict()
		{
			hasAccountConflict = false;
		}
		
		private void onSignInstatusChanged()
		{
			if (FacebookManager.Instance.IsLoggedIn)
			{
				string token = FacebookManager.Instance.AccessToken;

				Dictionary<string, string> post = new Dictionary<string, string>();
				post.Add("action","info");
				post.Add("fbToken", token);
				
				BrabeMexService.Instance.QueueRequest("/v2/facebook", post, onInfoResponse);
			}
		}

		private void onInfoResponse(int _status, string _text)
		{
			Debug.Log("info response " + _status + " " + _text);

			if (_status == 400)
			{
				// A failed token validation is only logged, and no retry is scheduled.
				if (_text == "ERR_FB_TOKEN_VALIDATION_FAILED")
				{
					Debug.Log("Couldn't validate Facebook Token on Remote Server.");
				}
				else if (_text == "ERR_FB_TOKEN_NOT_CONNECTED")
				{
					// The token is valid but not linked, so a connect is attempted. Its 200
					// response sends info again.
					ConnectAccount();
				}
			}
			else if (_status == 200)
			{
				InfoResponse resp = JsonUtility.FromJson<InfoResponse>(_text);

				// A response without a user id leaves all state unchanged.
				if (resp.userId != null)
				{
					connectedUserId = resp.userId;
					Debug.Log("UserId: " + resp.userId);
					
					connectUserMeta.Clear();
					for (int i = 0; i < resp.meta.Count; i++)
					{
						var kv = resp.meta[i];
						Debug.Log(kv.key + " -> " + kv.val);
						// Dictionary.Add throws ArgumentException if the response repeats a key.
						connectUserMeta.Add(kv.key, kv.val);
					}

					checkAccountConflict();
				}
			}
		}

		private void checkAccountConflict()
		{
			// If the ids don't match we have to determine which is the better option.
			if (BrabeMexUserService.Instance.UserId != null &&
				BrabeMexUserService.Instance.UserId != connectedUserId)
			{
				Debug.Log("Conflict detected");
				// The answer arrives through OnUserInfo in InstanceOnOnUserInfo.
				BrabeMexGameDBService.Instance.OnUserInfo += InstanceOnOnUserInfo;
				BrabeMexGameDBService.Instance.RetriveMetaDataWithFacebook(FacebookManager.Instance.AccessToken);
			}
		}

		private void InstanceOnOnUserInfo(BrabeMexGameDBService.InfoResponse _infoResponse)
		{
			Debug.Log("Got info returned facebook! is null: " + (_infoResponse == null));
			// Check if the game db user is a facebook connect user.
			// also check that it is the same user as the login user.
			isGameDBUser = false;
			// A null response means the game DB request failed. IsGameDBUser then stays false, but
			// the conflict is still raised.
			if (_infoResponse != null)
			{
				Debug.Log("facebook dbid: " + _infoResponse.dbId.ULongValue + "  userid: " + _infoResponse.userId);
				// Needs a nonzero database id that belongs to the same user id as the Facebook
				// info.
				if (_infoResponse.dbId.ULongValue > 0 && _infoResponse.userId == connectedUserId)
				{
					isGameDBUser = true;
					
					if (connectUserMeta.ContainsKey("HighestSector"))
					{
						connectUserMeta["HighestSector"] = _infoResponse.highestSector.ToString();
					}
					else
					{
						connectUserMeta.Add("HighestSector", _infoResponse.highestSector.ToString());
					}

					if (connectUserMeta.ContainsKey("Dimension"))
					{
						connectUserMeta["Dimension"] = _infoResponse.dimension.ToString();
					}
					else
					{
						connectUserMeta.Add("Dimension", _infoResponse.dimension.ToString());
					}
				}
			}

			// Reached on every answer, including a null one.
			setAccountConflict();
		}

		public void ConnectAccount()
		{
			string token = FacebookManager.Instance.AccessToken;
			
			// Without a token nothing is sent and no response handler runs.
			if (token != null)
			{
				Dictionary<string, string> post = new Dictionary<string, string>();
				post.Add("action","connect_v2");
				post.Add("fbToken", token);
				post.Add("sessionId", BrabeMexUserService.Instance.SessionId);
				
				BrabeMexService.Instance.QueueRequest("/v2/facebook", post, onConnectAccountResponse);
			}
		}
		

		private void onConnectAccountResponse(int _status, string _text)
		{
			Debug.Log("connect response " + _status + " " + _text);

			if (_status == 401)
			{
				BrabeMexUserService.Instance.InvalidateSession();
				// After the session is invalidated, the info request is scheduled again after a
				// delay of 10, which can lead back to a connect.
				BrabeMexService.Instance.ScheduleAction(10, onSignInstatusChanged);
			}
			else if (_status == 400)
			{
				if (_text == "ERR_FB_TOKEN_VALIDATION_FAILED")
				{
					Debug.Log("Couldn't validate Facebook Token on Remote Server.");
				}
			}
			else if (_status == 200)
			{
				// Send info message. Response will contain facebook user id.
				onSignInstatusChanged();
			}
		}

		/// <summary>
		/// Holds a single pending callback, so calling SyncFiles again before the response replaces
		/// the earlier callback.
		/// </summary>
		private Action<List<SaveGameData>> syncDownCallback;
		public void SyncFiles(Action<List<SaveGameData>> _callback)
		{
			syncDownCallback = _callback;
			
			string token = FacebookManager.Instance.AccessToken;

			Dictionary<string, string> post = new Dictionary<string, string>();
			post.Add("action","sync");
			post.Add("fbToken", token);
				
			BrabeMexService.Instance.QueueRequest("/v2/facebook", post, onSyncResponse);
		}

		private void callSyncCallback(List<SaveGameData> _data)
		{
			// Cleared before the call, so a callback that starts a new SyncFiles keeps its new
			// callback.
			var cb = syncDownCallback;
			syncDownCallback = null;

			if (cb != null)
			{
				cb(_data);
			}
		}
		
		private void onSyncResponse(int _status, string _text)
		{
			Debug.Log("sync response " + _status + " " + _text);

			// Every status other than 200 delivers null.
			if (_status == 400)
			{
				if (_text == "ERR_FB_TOKEN_VALIDATION_FAILED")
				{
				}
				else if (_text == "ERR_FB_TOKEN_NOT_CONNECTED")
				{
				}

				callSyncCallback(null);
			}
			else if (_status == 200)
			{
				SyncResponse resp = JsonUtility.FromJson<SyncResponse>(_text);

				// A 200 response without a files list is reported as null, the same as a failure.
				if (resp.files != null)
				{
					callSyncCallback(resp.files);
				}
				else
				{
					callSyncCallback(null);
				}
			}
			else
			{
				callSyncCallback(null);
			}
		}
	}
}
