/*
 * Links the player's Google Play sign-in to a backend account through /v2/googleplay and fetches
 * savegames linked to that Google account. A sign-in change sends an info request. If the server
 * reports the Google id as not connected, ConnectAccount posts the token with the current session
 * and, on success, repeats the info request. A successful info answer stores the linked user id
 * and meta. When the session's user id differs, BrabeMexGameDBService is asked for that account's
 * data before the AccountConflict event fires. SyncFiles works like the savegame service's sync,
 * delivering the files or null to one stored callback.
 */
using aldetor.admintool;
using aldetor.brabemex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.gpsm
{
  public class BrabeMexGooglePlayService
  {
      /// <summary>
      /// JsonUtility cannot read dictionaries, so the info response's meta arrives as this list and
      /// is then copied into connectUserMeta.
      /// </summary>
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
    
        #region Singleton.

        private static BrabeMexGooglePlayService instance;

        private bool initialized;
        private string connectedUserId;
        private bool isGameDBUser;
        private bool hasAccountConflict;
        private Action<List<SaveGameData>> syncDownCallback;

        /// <summary>
        /// Replaced on each successful info response, then extended with HighestSector and
        /// Dimension from the game database answer.
        /// </summary>
        Dictionary<string, string> connectUserMeta = new Dictionary<string, string>();        
        
        private BrabeMexGooglePlayService() {
      
        }

        public static BrabeMexGooglePlayService Instance {
            get {
                if (instance == null) {
                    instance = new BrabeMexGooglePlayService();
                }
                return instance;
            }
        }

        /// <summary>
        /// Subscribes first and then handles a sign-in that has already happened, since no change
        /// event would arrive for it.
        /// </summary>
        public void Initialize() {
            if (!initialized) {
                initialized = true;
                GooglePlayPlugin.Instance.SignInStateChanged += onSignInStateChanged;

                if (GooglePlayPlugin.IsInstalled && GooglePlayPlugin.Instance.IsSignedIn) {
                    onSignInStateChanged();                    
                }
            }
        }

        #endregion
        #region public.
        public string ConnectedUserId {

            get { return connectedUserId; }
        }

        public string GetConnctedUserMeta(string _key)
        {
            if (connectUserMeta.ContainsKey(_key)) {
                return connectUserMeta[_key];
            }

            return null;
        }

        public bool IsGameDBUser
        {
            get {
                return isGameDBUser;
            }
        }

        public bool HasAccountConflict {
            get {
                return hasAccountConflict;
            }
        }
      
        /// <summary>
        /// Raised from InstanceOnOnUserInfo after every answer to a conflict lookup, whether or not
        /// that answer was usable.
        /// </summary>
        public event Action AccountConflict;
        
        void setAccountConflict()
        {
            hasAccountConflict = true;
              
            if (AccountConflict != null) {
                AccountConflict();
            }
        }
        
        public void ClearAccountConflict() {
            hasAccountConflict = false;
        }
        #endregion

        #region internal.
        /// <summary>
        /// Signing out sends nothing and leaves the stored user id and meta unchanged.
        /// </summary>
        void onSignInStateChanged()
        {
            if (GooglePlayPlugin.Instance.IsSignedIn) {
                string googleToken = GooglePlayPlugin.Instance.IdToken;
                
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("action", "info");
                postData.Add("idToken", googleToken);
                
                BrabeMexService.Instance.QueueRequest("/v2/googleplay", postData, onInfoResponse);                
            }    
        }

        void onInfoResponse(int _status, string _text) {
            Debug.Log("info response "+_status + " "+_text);
            // Only the not-connected 400 leads anywhere: it starts ConnectAccount. Other 400
            // texts, and statuses other than 200, end the flow here.
            if (_status == 400) {
                if (_text == "ERR_GOOGLE_ID_VALIDATION_FAILED") {
                    Debug.Log("Couldn't validate Google Token on Remote Server.");                    
                }
                else if (_text == "ERR_GOOGLE_ID_NOT_CONNECTED") {
                    ConnectAccount();
                }
            }
            else if (_status == 200) {
                InfoResponse infoResponse = JsonUtility.FromJson<InfoResponse>(_text);

                // A 200 without a user id changes nothing, so the earlier id and meta are kept.
                if (infoResponse.userId != null) {
                    connectedUserId = infoResponse.userId;
                    
                    Debug.Log("UserId: "+infoResponse.userId);

                    // Clearing first ensures that keys missing from this response do not survive
                    // from an earlier one.
                    connectUserMeta.Clear();
                    
                    for (int i = 0; i < infoResponse.meta.Count; i++) {
                        KeyValue kv = infoResponse.meta[i];
                        Debug.Log(kv.key+" -> "+kv.val);
                        connectUserMeta.Add(kv.key, kv.val);
                    }

                    checkAccountConflict();
                }
            }
        }

        /// <summary>
        /// A conflict needs a known session user id that differs from the Google-linked one; when
        /// there is no session user id yet, nothing is checked.
        /// </summary>
        void checkAccountConflict()
        {
            if (BrabeMexUserService.Instance.UserId != null && 
                BrabeMexUserService.Instance.UserId != connectedUserId) {
                // we have conflict
                Debug.Log("Conflict detected");
                aldetor.transaction.BrabeMexGameDBService.Instance.OnUserInfo += InstanceOnOnUserInfo;
                aldetor.transaction.BrabeMexGameDBService.Instance.RetriveMetaDataWithGoogle(GooglePlayPlugin.Instance.IdToken);
            }
        }

        /// <summary>
        /// isGameDBUser is reset on each answer and set only when the database id is positive and
        /// its user id equals the linked one. In that case HighestSector and Dimension overwrite or
        /// add meta entries. The conflict flag and event follow in every case.
        /// </summary>
        private void InstanceOnOnUserInfo(aldetor.transaction.BrabeMexGameDBService.InfoResponse _infoResponse)
        {
            Debug.Log("Got info returned google! is null: "+(_infoResponse == null));
            
            isGameDBUser = false;
            
            if (_infoResponse != null)
            {
                Debug.Log("google dbid: "+_infoResponse.dbId.ULongValue+"  userid: "+_infoResponse.userId);

                if (_infoResponse.dbId.ULongValue > 0 && _infoResponse.userId == connectedUserId) {
                    isGameDBUser = true;
                    if (connectUserMeta.ContainsKey("HighestSector")) {
                        connectUserMeta["HighestSector"] = _infoResponse.highestSector.ToString();
                    }
                    else {
                        connectUserMeta.Add("HighestSector", _infoResponse.highestSector.ToString());
                    }
                    
                    if (connectUserMeta.ContainsKey("Dimension")) {
                        connectUserMeta["Dimension"] = _infoResponse.dimension.ToString();
                    }
                    else {
                        connectUserMeta.Add("Dimension", _infoResponse.dimension.ToString());
                    }
                }
            }
            
            setAccountConflict();
        }
        /// <summary>
        /// Without a session id but still signed in, the call repeats on each following frame
        /// through TimeManager until a session exists. If sign-in is lost, the repetition stops.
        /// </summary>
        public void ConnectAccount() {
            if (BrabeMexUserService.Instance.HasSessionId) {
                string googleToken = GooglePlayPlugin.Instance.IdToken;
                
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("action", "connect");
                postData.Add("idToken", googleToken);
                postData.Add("sessionId", BrabeMexUserService.Instance.SessionId);
                
                BrabeMexService.Instance.QueueRequest("/v2/googleplay", postData, onConnectAccountResponse);
            } else {
                if (GooglePlayPlugin.Instance.IsSignedIn) {
                    TimeManager.Instance.OnNextFrame(() => { ConnectAccount(); });
                }
            }
        }      
        
        void onConnectAccountResponse(int _status, string _text) {
            Debug.Log("connect response "+_status + " "+_text);

            // A 401 drops the session and schedules onSignInStateChanged after 10 seconds of
            // BrabeMexService's scaled time, restarting the flow from the info request.
            if (_status == 401) {
                BrabeMexUserService.Instance.InvalidateSession();
                BrabeMexService.Instance.ScheduleAction(10,onSignInStateChanged);
            } else if (_status == 400) {
                if (_text == "ERR_GOOGLE_ID_VALIDATION_FAILED") {
                    Debug.Log("Couldn't validate Google Token on Remote Server.");                    
                }
            }
            else if (_status == 200) {
                // Success restarts with the info request, so the linked user id and meta are
                // loaded and the conflict check runs.
                onSignInStateChanged();
            }
        }
        
        /// <summary>
        /// Authenticates by the Google id token alone, with no session id. As with the savegame
        /// sync, only the latest callback is kept.
        /// </summary>
        public void SyncFiles(Action<List<SaveGameData>> _callback)
        {
            syncDownCallback = _callback;
            
            string googleToken = GooglePlayPlugin.Instance.IdToken;
            
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "sync");
            postData.Add("idToken", googleToken);
            
            BrabeMexService.Instance.QueueRequest("/v2/googleplay", postData, onSyncResponse);
        }

        /// <summary>
        /// Clears the stored callback before invoking it, so each callback runs at most once.
        /// </summary>
        void callSyncCallback(List<SaveGameData> _data) {
            Action<List<SaveGameData>> callback = syncDownCallback;
            
            syncDownCallback = null;
            
            if (callback != null) {
                callback(_data);
            }
        }
        
        /// <summary>
        /// Every outcome, including each 400 text, delivers a result: the files list on a 200 that
        /// has one, and null otherwise.
        /// </summary>
        void onSyncResponse(int _status, string _text) {
            Debug.Log("sync response "+_status + " "+_text);
            if (_status == 400) {
                if (_text == "ERR_GOOGLE_ID_VALIDATION_FAILED") {
                    
                } else if(_text == "ERR_GOOGLE_ID_NOT_CONNECTED") {
                    
                }
                callSyncCallback(null);
            }
            else if (_status == 200) {
                SyncResponse syncResponse = JsonUtility.FromJson<SyncResponse>(_text);
                if (syncResponse.files != null) {
                    callSyncCallback(syncResponse.files);
                }
                else {
                    callSyncCallback(null);
                }
            }
            else {
                callSyncCallback(null);
            }
        }
    }
    #endregion
}
