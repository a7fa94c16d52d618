/*
 * Replaces local game data with server data, choosing a path from InterSceneContext keys set by
 * the previous scene. Start can wait until local transactions have reached the server, check
 * passed-in credentials, impersonate a handle, or sync by Google, Facebook or session auth. Gamedb
 * accounts go through a state machine: ValidateSession ensures a session, SyncFiles requests seven
 * partitions, and onDBPartition collects them. WriteDB overwrites the transaction DB, and Reboot
 * restarts the lifecycle. Google and Facebook accounts outside gamedb restore downloaded save
 * files instead. Failed partition rounds return to ValidateSession, and most other failures end in
 * startBootSequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;
using aldetor.ui;
using aldetor.gpsm;
using aldetor.brabemex;
using aldetor.savegame;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;

namespace aldetor
{
    public class SyncDownContext : MonoBehaviour
    {
        public LoadingBar LoadingBar;
        /// <summary>
        /// Screen pushed instead of restoring when a downloaded save came from a newer app version.
        /// </summary>
        public IScreen OutdatedClient;

        /// <summary>
        /// Stages of the gamedb sync, run in this order; a failed partition round goes back to
        /// ValidateSession.
        /// </summary>
        public enum GameDBState
        {
           ValidateSession,
           SyncFiles,
           WriteDB,
           Reboot
        }

        /// <summary>
        /// onNewSessionIdReceived acts only while this is ValidateSession, so a session event
        /// arriving in a later stage is ignored.
        /// </summary>
        private GameDBState gameDBState = GameDBState.ValidateSession;
        /// <summary>
        /// Credential sent with every partition request; what it holds depends on authType.
        /// </summary>
        private string token;
        /// <summary>
        /// One of session, google or facebook once a sync path is chosen; passed as-is to
        /// RetrieveDB and tested in reboot.
        /// </summary>
        private string authType;
        /// <summary>
        /// These flags make each event handler subscribe at most once and let OnDestroy remove only
        /// what was added.
        /// </summary>
        private bool sessionHandlerRegistered = false;
        private bool dbHandlerRegistered = false;
        private ShipJson shipData;
        private InventoryJson inventoryData;
        private TutorialJson tutorialData;
        private StatisticsJson statisticsData;
        private MessagesJson messagesData;
        private MQMessages mqMessagesData;
        private UserJson userData;
        /// <summary>
        /// Replies still outstanding in the current SyncFiles round; one per requested partition.
        /// </summary>
        private int pendingPartitions = 0;
        /// <summary>
        /// Set by any non-200 reply; the round is then dropped once all replies are in.
        /// </summary>
        private bool partitionFailed = false;
        /// <summary>
        /// True while waiting for local transactions to reach the server before the sync starts.
        /// </summary>
        private bool waitForSync = false;    
		/// <summary>
		/// True when SYNC_AUTH asks for a credential check before anything else.
		/// </summary>
		private	bool waitForApprovedCredentials = false;

		/// <summary>
		/// Each partition reply is parsed into this first, only to read partitionId and pick the
		/// typed class for the full parse.
		/// </summary>
		[Serializable]
		public class GenericDBPartition 
		{
			public string partitionId;
		}
		 

        [Serializable]
        public class ImpersonateRespone
        {
            public string userId;
            public string handle;
            public string password;
        }

        /// <summary>
        /// Dispatches to the stage method; each stage records itself in gameDBState and usually
        /// calls this again to move on.
        /// </summary>
        private void switchGameDBSyncState(GameDBState _state)
        {
            switch (_state)
            {
                case (GameDBState.ValidateSession):
                    validateSession();
                    break;
                case (GameDBState.SyncFiles):
                    syncFiles();
                    break;
                case (GameDBState.WriteDB):
                    writeDB();
                    break;
                case (GameDBState.Reboot):
                    reboot();
                    break;
            }
        }

        /// <summary>
        /// Stops background syncing first. If a session id exists or auth is not session based, it
        /// goes straight to SyncFiles. Otherwise it subscribes once to SessionIdReceived and
        /// restarts the user service, and onNewSessionIdReceived re-enters here.
        /// </summary>
        private void validateSession()
        {
            BrabeMexGameDBService.Instance.StopSyncing();
            gameDBState = GameDBState.ValidateSession;

            if (BrabeMexUserService.Instance.HasSessionId || authType != "session")
            {
                switchGameDBSyncState(GameDBState.SyncFiles);
            }
            else
            {
                if (!sessionHandlerRegistered)
                {
                    BrabeMexUserService.Instance.SessionIdReceived += onNewSessionIdReceived;
                    sessionHandlerRegistered = true;
                }

                BrabeMexUserService.Instance.InvalidateSession();
                BrabeMexUserService.Instance.Initialize();
            }
        }

        /// <summary>
        /// Unsubscribes first, so one event is handled per validation round. For session auth the
        /// new session id becomes the token before validateSession runs again and finds it.
        /// </summary>
        private void onNewSessionIdReceived()
        {
            if (sessionHandlerRegistered)
            {
                BrabeMexUserService.Instance.SessionIdReceived -= onNewSessionIdReceived;
                sessionHandlerRegistered = false;
            }

            if (gameDBState == GameDBState.ValidateSession)
            {
                if (authType == "session")
                {
                    token = BrabeMexUserService.Instance.SessionId;
                }
                validateSession();
            }
        }

        /// <summary>
        /// Clears any earlier round's results and requests all partitions; replies can arrive in
        /// any order through onDBPartition.
        /// </summary>
        private void syncFiles()
        {
            gameDBState = GameDBState.SyncFiles;

            shipData = null;
            inventoryData = null;
            tutorialData = null;
            statisticsData = null;
            messagesData = null;
            mqMessagesData = null;
            userData = null;
            // Must equal the number of RetrieveDB calls below.
            pendingPartitions = 7;
            partitionFailed = false;


            if (!dbHandlerRegistered)
            {
                BrabeMexGameDBService.Instance.DBPartitionRetrieved += onDBPartition;
                dbHandlerRegistered = true;
            }
            Debug.Log(authType);
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "ship");
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "inventory");
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "tutorial");
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "statistics");
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "messages");
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "mqMessages");
            BrabeMexGameDBService.Instance.RetrieveDB(authType, token, "user");
        }

        private void onDBPartition(int _status, string _text)
        {
            Debug.Log(_status+ " " + _text);

            // Example: if the third of seven replies is not 200, the remaining four are counted
            // down without parsing, and only when the count reaches 0 does the flow restart at
            // ValidateSession.
            pendingPartitions--;
            if (_status != 200)
            {
                partitionFailed = true;
            }
            if (partitionFailed)
            {
                if (pendingPartitions <= 0)
                {
                    switchGameDBSyncState(GameDBState.ValidateSession);
                }
                return;
            }

            // JsonUtility leaves missing fields unset, so a reply without a known partitionId
            // stores nothing but is still counted.
            GenericDBPartition gdb = JsonUtility.FromJson<GenericDBPartition>(_text);
            if(gdb != null && gdb.partitionId != null) 
			{
				Debug.Log("GOT Partition: " + gdb.partitionId);
				if (gdb.partitionId == "inventory") 
				{
					inventoryData = JsonUtility.FromJson<InventoryJson>(_text);
				} 
				else if (gdb.partitionId == "ship") 
				{
					shipData = JsonUtility.FromJson<ShipJson>(_text);
				} 
				else if (gdb.partitionId == "tutorial") 
				{
					tutorialData = JsonUtility.FromJson<TutorialJson>(_text);
				} 
				else if (gdb.partitionId == "statistics") 
				{
					statisticsData = JsonUtility.FromJson<StatisticsJson>(_text);
				} 
				else if (gdb.partitionId == "messages") 
				{
					messagesData = JsonUtility.FromJson<MessagesJson>(_text);
				} 
				else if (gdb.partitionId == "mqMessages") 
				{
					mqMessagesData = JsonUtility.FromJson<MQMessages>(_text);
				} 
				else if (gdb.partitionId == "user") 
				{
					userData = JsonUtility.FromJson<UserJson>(_text);
				} 
			}


			// Moves on only once all seven partitions are parsed; the handler is removed first so
			// stray replies cannot trigger WriteDB again.
			if (inventoryData != null && shipData != null && tutorialData != null && statisticsData != null && messagesData != null && mqMessagesData != null && userData != null)
			{
				if (dbHandlerRegistered)
				{
					BrabeMexGameDBService.Instance.DBPartitionRetrieved -= onDBPartition;
					dbHandlerRegistered = false;
				}
				switchGameDBSyncState(GameDBState.WriteDB);
			}


        }

        private void writeDB()
        {
            gameDBState = GameDBState.WriteDB;

            // All seven overwrites and the id update happen between BeginServerRecovery and
            // EndServerRecovery.
            TransactionDBManager.Instance.BeginServerRecovery();



            TransactionDBManager.Instance.OverwriteInventoryData(inventoryData);
            TransactionDBManager.Instance.OverwriteShipData(shipData);
            TransactionDBManager.Instance.OverwriteTutorialData(tutorialData);
            TransactionDBManager.Instance.OverwriteStatisticsData(statisticsData);
            TransactionDBManager.Instance.OverwriteMessagesData(messagesData);
            TransactionDBManager.Instance.OverwriteMqMessagesdata(mqMessagesData);
            TransactionDBManager.Instance.OverwriteUserData(userData);



            // The DB id becomes the highest version among six partitions, with the user partition
            // not included. Example: versions 12, 40, 7, 40, 3, 9 give 40.
            ulong id = inventoryData.v.ULongValue;
            id = Math.Max(id, shipData.v.ULongValue);
            id = Math.Max(id, tutorialData.v.ULongValue);
            id = Math.Max(id, statisticsData.v.ULongValue);
            id = Math.Max(id, messagesData.v.ULongValue);
            id = Math.Max(id, mqMessagesData.v.ULongValue);

            TransactionDBManager.Instance.OverwriteDBId(id);
            TransactionDBManager.Instance.EndServerRecovery();
            BrabeMexGameDBService.Instance.Reset();

            switchGameDBSyncState(GameDBState.Reboot);
        }

        /// <summary>
        /// Clears the account conflict for the platform used, plus the session and validation
        /// error, then resumes syncing and restarts the lifecycle at Boot.
        /// </summary>
        private void reboot()
        {
            if (authType == "google")
            {
                BrabeMexGooglePlayService.Instance.ClearAccountConflict();
            }
            else if (authType == "facebook")
            {
				BrabeMexFacebookService.Instance.ClearAccountConflict();
            }

            BrabeMexUserService.Instance.ClearSession();
            BrabeMexGameDBService.Instance.ClearValidationError();


            BrabeMexGameDBService.Instance.ResumeSyncing();
            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Boot);
        }

        void OnDestroy()
        {
            if (dbHandlerRegistered)
            {
                BrabeMexGameDBService.Instance.DBPartitionRetrieved -= onDBPartition;
                dbHandlerRegistered = false;
            }
            if (sessionHandlerRegistered)
            {
                BrabeMexUserService.Instance.SessionIdReceived -= onNewSessionIdReceived;
                sessionHandlerRegistered = false;
            }
        }

        /// <summary>
        /// Fallback on failure or after a save restore: drops queued requests and the session,
        /// returns to public mode and boots.
        /// </summary>
        private void startBootSequence()
        {
            BrabeMexService.Instance.ClearQueue();
            BrabeMexUserService.Instance.InvalidateSession();
            BrabeMexService.Instance.SwitchPublicMode();
            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Boot);
        }

        /// <summary>
        /// Asks /v2/gamedb for the account behind a handle. On a 200 reply with a matching handle,
        /// local DBs are reset, that account's id and password are stored, and the sync runs with
        /// session auth. Any other outcome boots.
        /// </summary>
        private void impersonate(string _userHandle)
        {
            // The returned handle must equal this lowercased form exactly to be accepted.
            _userHandle = _userHandle.ToLower();
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("action", "impersonate");
            param.Add("sessionId", BrabeMexUserService.Instance.SessionId);
            param.Add("userHandle", _userHandle);

            Debug.Log("Querying data for " + _userHandle);
            BrabeMexService.Instance.QueueRequest("/v2/gamedb", param,
            (int _code, string _text) =>
            {
                Debug.Log("response: " + _code);
                if (_code != 200)
                {
                    startBootSequence();
                    return;
                }

                ImpersonateRespone data = JsonUtility.FromJson<ImpersonateRespone>(_text);

                if (data.handle == _userHandle)
                {
                    TransactionDBManager.Instance.ResetDBs();
                    TransactionDBManager.Instance.SetUserData(data.userId, data.password);
                    BrabeMexUserService.Instance.ClearSession();
                    authType = "session";
                    switchGameDBSyncState(GameDBState.ValidateSession);
                }
                else
                {
                    startBootSequence();
                }
            });
        }

        private void Start()
        {
			waitForApprovedCredentials = false;
			// DEVMSG_CREDENTIALS under SYNC_AUTH routes StartSyncDown to checkCredentials; that
			// path returns before the SYNC_AUTH key is cleared.
			if(InterSceneContext.Instance.Has("SYNC_AUTH") && 
				InterSceneContext.Instance.Get<string>("SYNC_AUTH", string.Empty) == "DEVMSG_CREDENTIALS")
			{
				waitForApprovedCredentials = true;
			}

            waitForSync = false;
            // The key is cleared so the wait applies once, and fast sync mode is switched on while
            // Update waits.
            if (InterSceneContext.Instance.Has("SYNCDOWN_WAIT_FOR_SYNC"))
            {
                waitForSync = true;
                BrabeMexGameDBService.Instance.SetFastSyncMode(true);
                InterSceneContext.Instance.Clear("SYNCDOWN_WAIT_FOR_SYNC");
                LoadingBar.SimProgress("Please wait while syncing ...", 0, 5);
            }
            else
            {
                StartSyncDown();
            }
        }

        /// <summary>
        /// Polls each frame until the server's last transaction has caught up with the latest local
        /// one, then starts the sync once.
        /// </summary>
        private void Update()
        {
            if (waitForSync)
            {
                ulong diff = TransactionDBManager.Instance.LatestLiveTransaction - BrabeMexGameDBService.Instance.LastServerTransaction;
                if (diff <= 0)
                {
                    waitForSync = false;
                    StartSyncDown();
                }
            }
        }

		/// <summary>
		/// Reads the credentials passed from the previous scene and clears all three keys before
		/// the check. On success it follows the impersonation flow: reset DBs, store the
		/// credentials, use session auth, enter exclusive mode and go to ValidateSession. On
		/// failure it boots.
		/// </summary>
		private void checkCredentials()
		{
			string userId = InterSceneContext.Instance.Get<string>("SYNCDOWN_CHECK_CREDENTIALS_USER", string.Empty);
			string password = InterSceneContext.Instance.Get<string>("SYNCDOWN_CHECK_CREDENTIALS_PASS", string.Empty);
			InterSceneContext.Instance.Clear("SYNCDOWN_CHECK_CREDENTIALS_ENV");
			InterSceneContext.Instance.Clear("SYNCDOWN_CHECK_CREDENTIALS_USER");
			InterSceneContext.Instance.Clear("SYNCDOWN_CHECK_CREDENTIALS_PASS");

			BrabeMexUserService.Instance.CheckCredentials(
				userId, 
				password, 
				(bool _success) =>
			{
				if (_success) 
				{
					waitForApprovedCredentials = false;

					TransactionDBManager.Instance.ResetDBs ();
					TransactionDBManager.Instance.SetUserData (userId, password);
					BrabeMexUserService.Instance.ClearSession ();
					authType = "session";
					LoadingBar.SimProgress ("Please wait while syncing ...", 0.8f, 5);
					BrabeMexService.Instance.SwitchExclusiveMode ();
					switchGameDBSyncState (SyncDownContext.GameDBState.ValidateSession);
				} else {
					startBootSequence ();
				}
			}
			);
		}


        /// <summary>
        /// Precedence: a pending credential check, then DEBUG_IMPERSONATE, then the SYNC_AUTH
        /// value. Any other SYNC_AUTH value, or none, ends in startBootSequence.
        /// </summary>
        private void StartSyncDown()
        {
			if (waitForApprovedCredentials) 
			{
				checkCredentials ();
				return;
			}

            if (InterSceneContext.Instance.Has("DEBUG_IMPERSONATE"))
            {
                string userHandle = InterSceneContext.Instance.Get<string>("DEBUG_IMPERSONATE", string.Empty);
                InterSceneContext.Instance.Clear("DEBUG_IMPERSONATE");
                impersonate(userHandle);
                return;
            }


            LoadingBar.SimProgress("Please wait while syncing ...", 0.8f, 5);
            // Exclusive mode is entered before any branch below; startBootSequence switches back
            // to public mode.
            BrabeMexService.Instance.SwitchExclusiveMode();
            if (InterSceneContext.Instance.Has("SYNC_AUTH"))
            {
                string syncAuth = InterSceneContext.Instance.Get<string>("SYNC_AUTH", string.Empty);
                InterSceneContext.Instance.Clear("SYNC_AUTH");

                if (syncAuth == "GOOGLE")
                {
                    Debug.Log("Sync Down Googler gamedb: " + BrabeMexGooglePlayService.Instance.IsGameDBUser);
                    // Gamedb accounts sync through the state machine using the Google id token;
                    // other accounts take the save-file path below.
                    if (BrabeMexGooglePlayService.Instance.IsGameDBUser)
                    {
                        authType = "google";
                        token = GooglePlayPlugin.Instance.IdToken;
                        switchGameDBSyncState(GameDBState.ValidateSession);
                        return;
                    }

                    BrabeMexGooglePlayService.Instance.SyncFiles((List<BrabeMexGooglePlayService.SaveGameData> _files) =>
                    {
                        // A null list means the download failed, and the flow boots.
                        if (_files != null)
                        {
                            bool versionBlock = false;
                            Version appVersion = GameUtil.ParseVersion(Application.version);
                            for (int i = 0; i < _files.Count; i++)
                            {
                                BrabeMexGooglePlayService.SaveGameData file = _files[i];
                                Version gameVersion = GameUtil.ParseVersion(file.gameVersion);
                                // Any one file saved by a newer app version blocks the whole
                                // restore; e.g. app 1.2.0 against a file from 1.3.0 gives
                                // CompareTo < 0.
                                if (appVersion.CompareTo(gameVersion) < 0)
                                {
                                    versionBlock = true;
                                }
                            }

                            if (!versionBlock)
                            {
                                // Each file's Base64 data overwrites the local save with the same
                                // id. Then pending transactions, transaction DBs and gamedb state
                                // are cleared, and data managers reload before boot.
                                for (int i = 0; i < _files.Count; i++)
                                {
                                    BrabeMexGooglePlayService.SaveGameData file = _files[i];
                                    SaveGameManager.Instance.OverwriteSaveGame(file.fileId, Convert.FromBase64String(file.data), file.playtime);
                                }

                                TransactionManager.Instance.DeleteTransactions();
                                TransactionDBManager.Instance.ResetDBs();
                                BrabeMexGameDBService.Instance.Reset();
                                SaveGameManager.Instance.RefreshDataManagers();
                                BrabeMexGooglePlayService.Instance.ClearAccountConflict();
                                startBootSequence();
                            }
                            else
                            {
                                // The flow stops here with the outdated-client screen; no boot
                                // follows.
                                ScreenController.MenuInstance.PushScreen(OutdatedClient, null);
                            }
                        }
                        else
                        {
                            startBootSequence();
                        }
                    });
                    return;
                }
                if (syncAuth == "FACEBOOK")
                {
                    // Same flow as the Google branch, using the Facebook service and access token.
                    Debug.Log("Sync Down Facebook gamedb: " + BrabeMexFacebookService.Instance.IsGameDBUser);
					if (BrabeMexFacebookService.Instance.IsGameDBUser)
                    {
                        authType = "facebook";
                        token = FacebookManager.Instance.AccessToken;
                        switchGameDBSyncState(GameDBState.ValidateSession);
                        return;
                    }

					BrabeMexFacebookService.Instance.SyncFiles((List<BrabeMexFacebookService.SaveGameData> _files) =>
                    {
                        if (_files != null)
                        {
                            bool versionBlock = false;
                            Version appVersion = GameUtil.ParseVersion(Application.version);
                            for (int i = 0; i < _files.Count; i++)
                            {
								BrabeMexFacebookService.SaveGameData file = _files[i];
                                Version gameVersion = GameUtil.ParseVersion(file.gameVersion);
                                if (appVersion.CompareTo(gameVersion) < 0)
                                {
                                    versionBlock = true;
                                }
                            }

                            if (!versionBlock)
                            {
                                for (int i = 0; i < _files.Count; i++)
                                {
									BrabeMexFacebookService.SaveGameData file = _files[i];
                                    SaveGameManager.Instance.OverwriteSaveGame(file.fileId, Convert.FromBase64String(file.data), file.playtime);
                                }

                                TransactionManager.Instance.DeleteTransactions();
                                TransactionDBManager.Instance.ResetDBs();
                                BrabeMexGameDBService.Instance.Reset();
                                SaveGameManager.Instance.RefreshDataManagers();
								BrabeMexFacebookService.Instance.ClearAccountConflict();
                                startBootSequence();
                            }
                            else
                            {
                                ScreenController.MenuInstance.PushScreen(OutdatedClient, null);
                            }
                        }
                        else
                        {
                            startBootSequence();
                        }
                    });
                    return;
                }
                if (syncAuth == "SESSIONID")
                {
                    // Uses the current session id as the token.
                    authType = "session";
                    token = BrabeMexUserService.Instance.SessionId;
                    switchGameDBSyncState(GameDBState.ValidateSession);
                    return;
                }
            }

            startBootSequence();
        }

    }
}
