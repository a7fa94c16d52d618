/*
 * Talks to the backend's /v2/savegame endpoint for cloud savegame data and keeps a per-file cache
 * of the server's hash and playtime to compare local saves against. Requests go through
 * BrabeMexService's queue and are answered later from its Update, so every result arrives through
 * a callback. SyncFiles stores one pending callback, which onSyncResponse clears and then invokes.
 * GetSavegameMeta hands the caller a key/value dictionary. checkIfServerStateIsNewer compares
 * SaveGameManager's local file states against the cache. When any file is newer on the server, it
 * sets HasNewerCloudSaveState and raises NewerCloudSaveGameStateDetected, and the flag stays set
 * until ClearConflict resets it.
 */
using System;
using System.Collections.Generic;
using aldetor.admintool;
using aldetor.savegame;
using UnityEngine;

namespace aldetor.brabemex
{
    public class BrabeMexSavegameService
    {
        /// <summary>
        /// Field names must match the JSON keys that JsonUtility reads from the summary response,
        /// so renaming a field leaves it at its default value without any error.
        /// </summary>
        [Serializable]
        public class SaveGameSummaryEntry
        {
            public string fileId;
            public string hash;
            public long playtime;
            public string gameVersion;
        }

        /// <summary>
        /// This local name hides System.Collections.Generic.KeyValuePair inside this class. The
        /// summary's meta arrives as a list of these because JsonUtility cannot read a dictionary.
        /// </summary>
        [Serializable]
        public class KeyValuePair
        {
            public string key;
            public string value;
  
        }
        
        [Serializable]
        public class SaveGameSummaryResponse
        {
            public List<SaveGameSummaryEntry> savedFiles = new List<SaveGameSummaryEntry>();
            public List<KeyValuePair> meta = new List<KeyValuePair>();
        }

        [Serializable]
        public class SaveGameDataResponse
        {
            public string fileId;
            public long playtime;
            public string data;
        }

        /// <summary>
        /// Holds the last known server copy of one file, keyed by file id in serverStateCache. Hash
        /// decides whether the two copies are identical, and Playtime decides which side is newer.
        /// </summary>
        class ServerFileState
        {
            public long Playtime;
            public string Hash;  
        }

        [Serializable]
        public class BatchUpdateEntry
        {
            public string fileId;
            public string hash;
            public long playtime;
            public string data;
            public string meta = string.Empty;       
        }

        [Serializable]
        public class BatchUpdateList
        {
            public List<BatchUpdateEntry> updates = new List<BatchUpdateEntry>();
        }

        [Serializable]
        public class BatchUpdateResponseEntry
        {
            public string fileId;
            public string hash;
            public long playtime;
        }

        [Serializable]
        public class BatchUpdateResponse
        {
            public List<BatchUpdateResponseEntry> updatedFiles = new List<BatchUpdateResponseEntry>();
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
        private static BrabeMexSavegameService instance;

        private bool initialized;
        private string API_KEY = "YOUR_API_KEY";

        /// <summary>
        /// Filled only by updateServerState. An absent file id means the server copy is unknown,
        /// and the two comparison methods treat that case in opposite ways.
        /// </summary>
        Dictionary<string, ServerFileState> serverStateCache = new Dictionary<string, ServerFileState>();
        Dictionary<string, string> serverStateMeta = new Dictionary<string, string>();
        private bool checkStateRequestActive;
        private System.Version serverStateGameVersion;
        private DateTime lastServerStateUpdate;
        private bool serverStateUpdated;
        private DateTime lastSyncPush;
        private bool pushRequestActive;
        private bool priorityPushQueued;
        private bool hasNewerCloudSaveState;

        private BrabeMexSavegameService() {
      
        }

        /// <summary>
        /// Creates the single instance lazily on first access; because the constructor is private,
        /// this is the only way to obtain one.
        /// </summary>
        public static BrabeMexSavegameService Instance {
            get {
                if (instance == null) {
                    instance = new BrabeMexSavegameService();
                }
                return instance;
            }
        }

        public void Initialize() {
            if (!initialized) {
                initialized = true;

            }
        }
        #endregion
        
        /// <summary>
        /// Returns null instead of throwing for a key that is not present, so callers must check
        /// for null.
        /// </summary>
        public string GetServerStateMeta(string _key)
        {
            if (serverStateMeta.ContainsKey(_key)) {
                return serverStateMeta[_key];
            }

            return null;
        }

        bool isServerStateUpdated {
            get {
                return serverStateUpdated;
            }
        }
        
        /// <summary>
        /// True when the local file should be pushed. A file the cache has never seen counts as
        /// outdated, an identical hash never does, and otherwise the larger playtime wins. Example:
        /// with cache playtime 500, local playtime 620 and different hashes the result is true;
        /// with local playtime 400 it is false.
        /// </summary>
        bool isOutdatedOnServer(string _fileId, string _hash, long _playTime) 
        {
            if (!serverStateCache.ContainsKey(_fileId)) {
                return true;
            }
            
            if (serverStateCache[_fileId].Hash == _hash) {
                return false;
            }
            
            return serverStateCache[_fileId].Playtime < _playTime;
        }

        /// <summary>
        /// Mirrors isOutdatedOnServer, except that an unknown file is never treated as newer on the
        /// server. With different hashes and equal playtimes both methods return false, so neither
        /// side is preferred.
        /// </summary>
        bool isNewerOnServer(string _fileId, string _hash, long _playTime) {
            if (!serverStateCache.ContainsKey(_fileId)) {
                return false;
            }
            
            if (serverStateCache[_fileId].Hash == _hash) {
                return false;
            }
            
            return serverStateCache[_fileId].Playtime > _playTime;
        }

        /// <summary>
        /// Creates the entry the first time a file id is seen and then overwrites both values, so
        /// the cache holds the most recent server state given for that file.
        /// </summary>
        void updateServerState(string _fileId, string _hash, long _playtime) {
            if (!serverStateCache.ContainsKey(_fileId)) {
                serverStateCache.Add(_fileId, new ServerFileState());
            }

            serverStateCache[_fileId].Playtime = _playtime;
            serverStateCache[_fileId].Hash = _hash;
        }

        public void NotifyPriotiyPush() {
 
        }

        public event Action NewerCloudSaveGameStateDetected;
        
        public bool HasNewerCloudSaveState { get { return hasNewerCloudSaveState; } }
        /// <summary>
        /// Checks every local file instead of stopping at the first match, but the flag and the
        /// event fire at most once per call, however many files are newer. Nothing here clears the
        /// flag; it stays set until ClearConflict is called.
        /// </summary>
        void checkIfServerStateIsNewer() {
            List<SaveGameManager.FileState> newerFileStates = SaveGameManager.Instance.GetFileStates();

            bool hasNewerStates = false;
            for (int i = 0; i < newerFileStates.Count; i++) {
                SaveGameManager.FileState state = newerFileStates[i];
                if (isNewerOnServer(state.FileId, state.Hash, state.Playtime)) {
                    hasNewerStates = true;
                }
            }
            
            if (hasNewerStates) {
                hasNewerCloudSaveState = true;
                if (NewerCloudSaveGameStateDetected != null) {
                    NewerCloudSaveGameStateDetected();
                }
            }
        }

        public void ClearConflict() {
            hasNewerCloudSaveState = false;
        }
        
        /// <summary>
        /// Only one download callback is held at a time. A second call before the first response
        /// replaces the stored callback, and whichever response arrives first delivers its result
        /// to it.
        /// </summary>
        public void SyncFiles(Action<List<SaveGameData>> _callback)
        {
            syncDownCallback = _callback;
            
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "sync");
            postData.Add("sessionId", BrabeMexUserService.Instance.SessionId);

            // AdminHelper.GetSignedBody builds the body from API_KEY and the two fields. The body
            // is sent as raw bytes, which BrabeMexService posts unchanged.
            byte[] rawData = aldetor.admintool.AdminHelper.GetSignedBody(API_KEY, postData);
            
            BrabeMexService.Instance.QueueRawRequest("/v2/savegame", rawData, onSyncResponse);
        }

        /// <summary>
        /// Public, so code outside this class can set or clear it. callSyncCallback nulls it before
        /// invoking, so each stored callback runs at most once, even when that callback starts
        /// another sync.
        /// </summary>
        public Action<List<SaveGameData>> syncDownCallback;
        void callSyncCallback(List<SaveGameData> _data) {
            Action<List<SaveGameData>> callback = syncDownCallback;
            syncDownCallback = null;
            if (callback != null) {
                callback(_data);
            }
        }
        /// <summary>
        /// Statuses -1 and 504 never reach this method, because BrabeMexService retries them
        /// itself. Any other non-200 status, and a 200 whose body has no files list, both deliver
        /// null.
        /// </summary>
        void onSyncResponse(int _status, string _text) {
            if (_status != 200) {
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
        }
        
        /// <summary>
        /// Without a FacebookManager login, the callback runs immediately with an empty dictionary.
        /// Otherwise it runs later from BrabeMexService's Update, receiving either the parsed meta
        /// or an empty dictionary on a non-200 status. No post data is given, so this is a GET and
        /// the access token travels in the query string.
        /// </summary>
        public void GetSavegameMeta(Action<Dictionary<string, string>> _callback) {
            if (FacebookManager.Instance.IsLoggedIn) {
                BrabeMexService.Instance.QueueRequest(
                "/v2/savegame?fbToken=" + FacebookManager.Instance.AccessToken, null,
                (int _status, string _text) => {
                    if (_status == 200) {
                        SaveGameSummaryResponse meta = JsonUtility.FromJson<SaveGameSummaryResponse>(_text);
                    
                        Dictionary<string, string> metaDict = new Dictionary<string, string>();
                    
                        for (int i = 0; i < meta.meta.Count; i++) {
                            KeyValuePair kv = meta.meta[i];
                            // Duplicate keys in the response do not throw; the last value for a
                            // key wins. Example: the entries (a,1) and (a,2) give a=2.
                            if (metaDict.ContainsKey(kv.key)) {
                                metaDict[kv.key] = kv.value;
                            }
                            else {
                                metaDict.Add(kv.key, kv.value);
                            }
                        }

                        _callback(metaDict);
                    }
                    else {
                        _callback(new Dictionary<string, string>());
                    }
                });
            }
            else {
                _callback(new Dictionary<string, string>());
            }
        }
    }
}
