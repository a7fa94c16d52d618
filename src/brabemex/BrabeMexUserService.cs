/*
 * Manages the player's login for the BrabeMex server. Credentials are read from and written to
 * TransactionDBManager, and a session id comes from "/v2/auth" requests sent through
 * BrabeMexService. Register asks the server for new credentials, stores them and then logs in.
 * Initialize logs in with the stored credentials when no session is held, and a successful login
 * stores the session id and raises SessionIdReceived. Nested save-data classes describe older
 * stored user records, which TryMigrateState moves into TransactionDBManager.
 */
namespace aldetor.brabemex {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using aldetor.transaction;
    using aldetor.savegame;

    public class BrabeMexUserService : ISaveGameDataManager
    {
        private static BrabeMexUserService instance;

        [Serializable]
        public class SaveData_v01 : ISaveGameDataV2
        {
            public String UserId;
            public String Password;

            public override int Version {
                get {
                    return 1;
                }
            }

            /// <summary>
            /// Passes no older converter, which ends the conversion chain at version 1.
            /// </summary>
            public static SaveData_v01 Convert(object _obj){
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        [Serializable]
        public class SaveData_v02 : SaveGameDataV3
        {
            public String UserId;
            public String Password;

            public override int Version {
                get {
                    return 2;
                }
            }

            private static SaveGameUtil.SaveGameConverterDelegate sd;
            public static SaveData_v02 Convert(object _obj){
                // Hands SaveData_v01.Convert to SaveGameUtil as the converter for older data.
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to create the service.
        /// </summary>
        private BrabeMexUserService() {
            restoreState();
        }

        public static SaveData_v02 ConvertSaveGame(System.Object _obj){
            return SaveData_v02.Convert(_obj);
        }

        private SaveGameDataV3 getSaveGame() {
            return null;
        }

        public bool supportsRefresh(){
            return true;
        }

        public void RefreshData(){
            restoreState();
        }

        public void SaveData() {
            saveState();
        }

        private void restoreState() {
        }

        private void saveState() {
        }

        public void TryMigrateState(){
            // Moves credentials from the old "MF_USER" save into TransactionDBManager. The file is
            // marked deleted only after the credentials are set, so if an earlier step throws, the
            // file remains for the next attempt.
            if(SaveGameUtil.ExistsFile("MF_USER")){
                SaveGameDataV3 state = SaveGameManager.Instance.GetState(this);
                SaveData_v02 usrData = ConvertSaveGame(state);
                TransactionDBManager.Instance.SetUserData(usrData.UserId, usrData.Password);
                SaveGameUtil.MarkFileDeleted("MF_USER");
            }
        }
        


        public static BrabeMexUserService Instance {
            get {
                if (instance == null) {
                    instance = new BrabeMexUserService();
                }
                return instance;
            }
        }

        /// <summary>
        /// Read from TransactionDBManager on every access; no local copy is kept.
        /// </summary>
        private string userId {
            get {
                return TransactionDBManager.Instance.User.UserName;
            }
        }

        private string password {
            get {
                return TransactionDBManager.Instance.User.Password;
            }
        }

        /// <summary>
        /// Check if we have any credentials stored
        /// </summary>
        public bool HasCredentials {
            get {
                return !string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(password);
            }
        }

        /// <summary>
        /// Check if we have a userId stored
        /// </summary>
        public bool HasHandle {
            get {
                return !string.IsNullOrEmpty(userId);
            }
        }

        /// <summary>
        /// Get user handle
        /// </summary>
        public string UserHandle {
            get {
                // Builds a handle from the last 8 characters of the user id, upper-cased and split
                // 4-4: "x1y2z3a4b5c6" gives "Z3A4-B5C6". The id needs at least 8 characters.
                if (!string.IsNullOrEmpty(userId)) {
                    return userId.Substring(userId.Length - 8, 4).ToUpper() + "-" + 
                            userId.Substring(userId.Length - 4).ToUpper();
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Get user id
        /// </summary>
        public string UserId {
            get {
                if (!string.IsNullOrEmpty(userId)) {
                    return userId;
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Save credentials in the database
        /// </summary>
        /// <param name="_userId">String</param>
        /// <param name="_password">String</param>
        public void SetCredentials(string _userId, string _password) {
            // Writes only when the stored user name is null, so existing credentials are not
            // overwritten; an empty name also blocks the write.
            if (userId == null) {
                TransactionDBManager.Instance.SetUserData(_userId, _password);
                saveState();
            }
        }

        /// <summary>
        /// Initialize login sequence (either request register or login)
        /// </summary>
        public void Initialize() {
            // Does nothing while a session is held; without stored credentials it only logs a
            // warning and does not call Register.
            if (sessionId == null) {
                if (HasCredentials) {
                    loginWithCredentials();
                }else {
                    Debug.LogWarning("No Credentials found!");
                }
            }
        }

        /// <summary>
        /// Request new credentials from the server
        /// </summary>
        public void Register(){
            CFLog.Log("MF_AUTH: Registering on Server");
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("action", "register");
            // Sends no credentials; the server's answer carries the new ones.
            BrabeMexService.Instance.QueueRequest("/v2/auth", dict, onRegisterResponse);
        }

        /// <summary>
        /// Callback with the new credentials
        /// </summary>
        /// <param name="_status">Int</param>
        /// <param name="_text">String</param>
        private void onRegisterResponse(int _status, string _text) {
            // Credentials are stored only on status 200 with both fields present, and login
            // follows at once, so a successful registration ends in a session id.
            if (_status == 200) {
                RegisterResponse res = JsonUtility.FromJson<RegisterResponse>(_text);
                if (res.userId != null && res.password != null) {
                    TransactionDBManager.Instance.SetUserData(res.userId, res.password);
                    saveState();
                    loginWithCredentials();
                }
            }
        }

        /// <summary>
        /// Request a new sessionId using the stored credentials
        /// </summary>
        private void loginWithCredentials() {
            CFLog.Log("MF_AUTH: Loging in with UserId: " + userId);
            if (userId == null) {
                Debug.LogWarning("No Credentials found!");
            }else {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("action", "login_password");
                dict.Add("userId", userId);
                dict.Add("password", password);
                BrabeMexService.Instance.QueueRequest("/v2/auth", dict, onLoginWithCredentialsResponse);
            }
        }

        /// <summary>
        /// Request a new sessionId for the given credentials
        /// </summary>
        /// <param name="_userId">String</param>
        /// <param name="_pass">String</param>
        public void CheckCredentials(string _userId, string _pass, Action<bool> _callback) {
            // Tests the given credentials without storing them or any session id; any status other
            // than 200 reports false.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("action", "login_password");
            dict.Add("userId", _userId);
            dict.Add("password", _pass);
            BrabeMexService.Instance.QueueRequest("/v2/auth", dict, (int _status, string _text) => {
                if(_status == 200){
                    _callback.Invoke(true);
                }else{
                    _callback.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Check the response and get a new sessionId
        /// </summary>
        /// <param name="_status">Int</param>
        /// <param name="_text">String</param>
        private void onLoginWithCredentialsResponse(int _status, string _text) {
            // Any status other than 200 leaves the session unchanged and raises no event.
            if (_status == 200) {
                LoginResponse res = JsonUtility.FromJson<LoginResponse>(_text);
                setSessionId(res.sessionId);
            }
        }


        /// <summary>
        /// The event to notify the listeners, that a new sessionId is available
        /// </summary>
        public event Action SessionIdReceived;

        /// <summary>
        /// Check if a sessionId is available
        /// </summary>
        public bool HasSessionId {
            get {
                return (sessionId != null);
            }
        }

        /// <summary>
        /// Get the current sessionId
        /// </summary>
        public string SessionId {
            get {
                return sessionId;
            }
        }

        /// <summary>
        /// Save a new sessionId and notify the listeners
        /// </summary>
        /// <param name="_sessionId">String</param>
        private void setSessionId(string _sessionId) {
            CFLog.Log("MF_AUTH: Received Session Id");
            // Assigned before the event fires, so listeners read the new SessionId.
            sessionId = _sessionId;
            if (SessionIdReceived != null) {
                SessionIdReceived();
            }
        }

        /// <summary>
        /// Clear the sessionId
        /// </summary>
        public void ClearSession() {
            // Unlike InvalidateSession, this does not start a new login.
            this.sessionId = null;
        }

        public void InvalidateSession() {
            // Only a held session triggers a new login, so repeated calls while logged out do
            // nothing.
            if (sessionId != null) {
                sessionId = null;
                Initialize();
            }
        }

        /// <summary>
        /// Kept only in memory; null means not logged in.
        /// </summary>
        private string sessionId;

        [Serializable]
        public class LoginResponse {
            public string userId;
            public string sessionId;
        }

        [Serializable]
        public class RegisterResponse {
            public string userId;
            public string password;
        }
    }

}
