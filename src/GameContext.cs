/*
 * Exposes game-wide player state, mostly read from TransactionDBManager statistics: install
 * version, AbGroup, rating popup data, name and last idle reward. It also keeps an in-memory
 * playtime counter and a pending-idle-reward flag. The singleton is built on first access, when it
 * runs restoreState and registers saveState as a suspend callback with SaveGameManager. Initialize
 * later hooks a realtime callback that feeds frame deltas into the playtime counter. Ten nested
 * SaveData classes describe successive layouts of the legacy context save, each Convert delegating
 * to the previous version's converter. TryMigrateState moves that legacy save into a transaction
 * and then marks its file deleted.
 */
using System;
using System.Collections.Generic;
using aldetor.savegame;
using aldetor.ui;
using aldetor.transaction;
using aldetor.brabemex;
using UnityEngine;

namespace aldetor {
    public class GameContext : ISaveGameDataManager {

        static GameContext instance;
        bool initialized = false;

        int ratingPopupShownCount = 0;
        bool ratingPopupAnswered = false;
        DateTime ratingPopupTime;

        /// <summary>
        /// Whole seconds of playtime counted by this instance; Playtime reports the larger of this
        /// and SaveGameManager.HighestPlayTime.
        /// </summary>
        long playtime = 0;
        /// <summary>
        /// Fractional remainder below one second, carried between realtime updates so short frame
        /// deltas are not lost.
        /// </summary>
        float elapsedTime = 0f;

        DateTime installDate;

        /// <summary>
        /// Starts true, so a fresh instance reports a pending idle reward until
        /// ClearPendingIdleReward is called.
        /// </summary>
        bool pendingIdleReward = true;

        /// <summary>
        /// Private, so instances are only obtained through Instance.
        /// </summary>
        GameContext()
        {
            restoreState();
            // Registering here ties saveState to SaveGameManager's suspend handling for the
            // lifetime of the singleton.
            SaveGameManager.Instance.AddSuspendCallback(saveState);
        }

        public static GameContext Instance {
            get {
                if (instance == null) {
                    instance = new GameContext();
                }
                return instance;
            }
        }

        /// <summary>
        /// Upgrades a stored save object to the newest layout by starting the converter chain at
        /// SaveData_v10.
        /// </summary>
        public static SaveData_v10 ConvertSaveGame(object _obj)
        {
            return SaveData_v10.Convert(_obj);
        }

        #region inner classes

        /// <summary>
        /// Oldest save layout; its Convert passes null as the fallback converter, which ends the
        /// chain every later version builds on.
        /// </summary>
        [System.Serializable]
        public class SaveData_v01 : ISaveGameData {
            public DateTime SuspendTime;
            public bool pendingIdleReward;

            public override int Version {
                get {
                    return 1;
                }
            }

            public static SaveData_v01 Convert(object _obj)
            {
                SaveData_v01 save = SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);

                return save;
            }
        }



        /// <summary>
        /// Each later layout repeats all fields of the previous one and adds new ones; this one
        /// adds the AbGroup fields and passes SaveData_v01.Convert as its fallback.
        /// </summary>
        [System.Serializable]
        public class SaveData_v02 : ISaveGameData {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;

            public override int Version {
                get {
                    return 2;
                }
            }

            public static SaveData_v02 Convert(object _obj)
            {
                SaveData_v02 save = SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);

                return save;
            }
        }


        /// <summary>
        /// Adds the BrabeMex user and password fields to the layout.
        /// </summary>
        [System.Serializable]
        public class SaveData_v03 : ISaveGameData {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;

            public override int Version {
                get {
                    return 3;
                }
            }

            public static SaveData_v03 Convert(object _obj)
            {
                SaveData_v03 save = SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);

                return save;
            }
        }

        /// <summary>
        /// Adds the install version and beta flag; the install version is one of the values
        /// TryMigrateState carries into the transaction.
        /// </summary>
        [System.Serializable]
        public class SaveData_v04 : ISaveGameData {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;

            public override int Version {
                get {
                    return 4;
                }
            }

            public static SaveData_v04 Convert(object _obj)
            {
                SaveData_v04 save = SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);

                return save;
            }
        }


        /// <summary>
        /// Adds rating popup data under the field names RatingPopupShownCount, RatingPopupAnswered
        /// and RatingPoupTime, which TryMigrateState reads by those names.
        /// </summary>
        [System.Serializable]
        public class SaveData_v05 : ISaveGameData {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;
            public int RatingPopupShownCount;
            public bool RatingPopupAnswered;
            public DateTime RatingPoupTime;

            public override int Version {
                get {
                    return 5;
                }
            }

            public static SaveData_v05 Convert(object _obj)
            {
                SaveData_v05 save = SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);

                return save;
            }
        }


        /// <summary>
        /// Switches the base type to ISaveGameDataV2 and adds Playtime.
        /// </summary>
        [System.Serializable]
        public class SaveData_v06 : ISaveGameDataV2 {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;
            public int RatingPopupShownCount;
            public bool RatingPopupAnswered;
            public DateTime RatingPoupTime;
            public long Playtime;

            public override int Version {
                get {
                    return 6;
                }
            }

            public static SaveData_v06 Convert(object _obj)
            {
                SaveData_v06 save = SaveGameUtil.ConvertSaveGame<SaveData_v06>(_obj, SaveData_v05.Convert);

                return save;
            }
        }


        /// <summary>
        /// Adds AscensionSector, initialized to -1.
        /// </summary>
        [System.Serializable]
        public class SaveData_v07 : ISaveGameDataV2 {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;
            public int RatingPopupShownCount;
            public bool RatingPopupAnswered;
            public DateTime RatingPoupTime;
            public long Playtime;
            public int AscensionSector = -1;

            public override int Version {
                get {
                    return 7;
                }
            }

            public static SaveData_v07 Convert(object _obj)
            {
                SaveData_v07 save = SaveGameUtil.ConvertSaveGame<SaveData_v07>(_obj, SaveData_v06.Convert);

                return save;
            }
        }


        /// <summary>
        /// Same fields as v07, but it derives from SaveGameDataV3, the type GetState returns in
        /// TryMigrateState.
        /// </summary>
        [System.Serializable]
        public class SaveData_v08 : SaveGameDataV3 {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;
            public int RatingPopupShownCount;
            public bool RatingPopupAnswered;
            public DateTime RatingPoupTime;
            public long Playtime;
            public int AscensionSector = -1;

            public override int Version {
                get {
                    return 8;
                }
            }

            public static SaveData_v08 Convert(object _obj)
            {
                SaveData_v08 save = SaveGameUtil.ConvertSaveGame<SaveData_v08>(_obj, SaveData_v07.Convert);

                return save;
            }
        }

        /// <summary>
        /// Adds PlayerName and exposes it through GetMeta.
        /// </summary>
        [System.Serializable]
        public class SaveData_v09 : SaveGameDataV3 {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;
            public int RatingPopupShownCount;
            public bool RatingPopupAnswered;
            public DateTime RatingPoupTime;
            public long Playtime;
            public int AscensionSector = -1;
            public string PlayerName;

            public override int Version {
                get {
                    return 9;
                }
            }

            public static SaveData_v09 Convert(object _obj)
            {
                SaveData_v09 save = SaveGameUtil.ConvertSaveGame<SaveData_v09>(_obj, SaveData_v08.Convert);

                return save;
            }

            /// <summary>
            /// The key is added only for a non-empty name, so an unnamed save yields an empty
            /// dictionary rather than an entry with a null or empty value.
            /// </summary>
            public override Dictionary<string, string> GetMeta()
            {
                Dictionary<string, string> meta = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(PlayerName)) {
                    meta.Add("PlayerName", PlayerName);
                }
                return meta;
            }
        }

        /// <summary>
        /// Newest layout, adding InstallDate; ConvertSaveGame and TryMigrateState work with this
        /// shape.
        /// </summary>
        [System.Serializable]
        public class SaveData_v10 : SaveGameDataV3 {
            public DateTime SuspendTime;
            public bool pendingIdleReward;
            public bool AbGroupAssigned;
            public string AbGroup;
            public string BrabeMexUser;
            public string BrabeMexPassword;
            public string InstallVersion;
            public bool IsBeta;
            public int RatingPopupShownCount;
            public bool RatingPopupAnswered;
            public DateTime RatingPoupTime;
            public long Playtime;
            public int AscensionSector = -1;
            public string PlayerName;
            public DateTime InstallDate;

            public override int Version {
                get {
                    return 10;
                }
            }

            public static SaveData_v10 Convert(object _obj)
            {
                SaveData_v10 save = SaveGameUtil.ConvertSaveGame<SaveData_v10>(_obj, SaveData_v09.Convert);

                return save;
            }

            /// <summary>
            /// Same metadata rule as SaveData_v09: PlayerName appears only when it is non-empty.
            /// </summary>
            public override Dictionary<string, string> GetMeta()
            {
                Dictionary<string, string> meta = new Dictionary<string, string>();
                if (!String.IsNullOrEmpty(PlayerName)) {
                    meta.Add("PlayerName", PlayerName);
                }
                return meta;
            }
        }

        #endregion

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

        public bool supportsRefresh()
        {
            return true;
        }

        /// <summary>
        /// Re-runs the same restore step the constructor used, on this existing instance.
        /// </summary>
        public void RefreshData()
        {
            restoreState();
        }

        public void SaveData()
        {
            saveState();
        }

        /// <summary>
        /// Runs only while the CTX migration is not recorded and the CTX file exists. The file is
        /// marked deleted only once the transaction is applied.
        /// </summary>
        public void TryMigrateState()
        {
            if (!TransactionDBManager.Instance.Statistics.migration.IsMigrated("CTX") && SaveGameUtil.ExistsFile("CTX")) {
                // Reads the legacy state through SaveGameManager for this manager, then upgrades
                // it to the v10 layout before copying fields into the transaction.
                SaveGameDataV3 save = SaveGameManager.Instance.GetState(this);
                SaveData_v10 gameState = ConvertSaveGame(save);

                MigrateContextTransaction trx = new MigrateContextTransaction();
                // Only the install version, AbGroup, player name and the three rating values are
                // set on the transaction; other legacy fields such as Playtime and AscensionSector
                // are not passed here.
                trx.SetVersionData(gameState.InstallVersion, gameState.AbGroup, gameState.PlayerName);
                trx.SetRatingData(gameState.RatingPoupTime, gameState.RatingPopupShownCount, gameState.RatingPopupAnswered);

                // If CanApply refuses, neither the transaction nor the file deletion happens, so
                // the migration is attempted again on the next call.
                if (TransactionDBManager.Instance.CanApply(trx)) {
                    TransactionDBManager.Instance.ApplyTransaction(trx);
                    SaveGameUtil.MarkFileDeleted("CTX");
                }
            }
        }

        public DateTime IdleSuspendtime {
            get {
                DateTime res = TransactionDBManager.Instance.Statistics.progress.LastIdleReward;
                // A stored value earlier than the fixed cutoff, such as an unset default DateTime,
                // is replaced by the current UTC time, so time measured from it starts near zero
                // instead of an enormous span.
                if (res.CompareTo(new DateTime(2010, 1, 1)) < 0) {
                    res = DateTime.UtcNow;
                }
                return res;
            }
        }

        public string InstallVersion {
            get {
                return TransactionDBManager.Instance.Statistics.meta.InstallVersion;
            }
        }

        public string ABGroup {
            get {
                return TransactionDBManager.Instance.Statistics.meta.ABGroup;
            }
        }

        public int RatingPopupShownCount {
            get {
                return TransactionDBManager.Instance.Statistics.rating.Count;
            }
        }

        public bool RatingPopupAnswered {
            get {
                // Any recorded answer other than NoAnswer counts as answered.
                return (TransactionDBManager.Instance.Statistics.rating.Answer != RatingPopupScreen.RatingResult.NoAnswer);
            }
        }

        public DateTime RatingPopupViewTime {
            get {
                return TransactionDBManager.Instance.Statistics.rating.Timestamp;
            }
        }

        public bool PendingIdleReward {
            get {
                return pendingIdleReward;
            }
        }

        public void SetPendingIdleReward()
        {
            pendingIdleReward = true;
        }

        public void ClearPendingIdleReward()
        {
            pendingIdleReward = false;
        }

        public long Playtime {
            get {
                // Taking the maximum keeps reported playtime from dropping below the highest value
                // SaveGameManager knows; for example, local 120 and highest 500 give 500.
                return Math.Max(playtime, SaveGameManager.Instance.HighestPlayTime);
            }
        }

        private void incElapsedTime(float _dt)
        {
            elapsedTime += _dt;

            // Worked case: elapsedTime 0.7 plus a delta of 0.6 gives 1.3, so one second is added
            // to playtime and about 0.3 is kept; a single delta of 2.4 from zero adds 2 and keeps
            // about 0.4.
            if (elapsedTime >= 1f) {
                double incS = Math.Truncate(elapsedTime);
                playtime += (long) incS;
                elapsedTime -= (float) incS;
            }
        }

        public string PlayerName {
            get {
                string name = TransactionDBManager.Instance.Statistics.meta.Name;
                if (String.IsNullOrEmpty(name)) {
                    // Without a stored name a placeholder is built from the user handle; for
                    // example, handle abc gives Player-abc.
                    name = "Player-" + BrabeMexUserService.Instance.UserHandle;
                }
                return name;
            }
        }

        public void SetPlayerName(string _name)
        {
            // The name is written only through a transaction; PlayerName reads
            // Statistics.meta.Name.
            TransactionDBManager.Instance.ApplyTransaction(new SetPlayerNameTransaction(_name));
        }

        public bool HasPointInLifetime {
            get {
                // True only when installDate is strictly later than the fixed cutoff in this
                // comparison.
                return (DateTime.Compare(installDate, new DateTime(2017, 05, 01)) > 0);
            }
        }

        public int PointInLife {
            get {
                TimeSpan s = DateTime.UtcNow.Subtract(installDate);
                // Whole days since install, rounded down, so 3.9 days gives 3; an install date in
                // the future gives a negative count, which is clamped to 0.
                int days = (int) Math.Floor(s.TotalDays);
                return Math.Max(0, days);
            }
        }

        public void Initialize()
        {
            // Guards against adding the realtime callback twice, which would count each frame's
            // time twice.
            if (!initialized) {
                initialized = true;

                TimeManager.Instance.AddRealtimeCallback(realtimeUpdate);
            }
        }

        private void realtimeUpdate(float _dt)
        {
            // Playtime only advances once Initialize has registered this callback.
            incElapsedTime(_dt);
        }
    }
}
