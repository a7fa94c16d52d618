/*
 * Holds the player's settings as cached values backed by the transaction inventory's settings
 * store. Each setting reads through to the store until a setter changes it; from then on the
 * cached value is served, and Sync writes all changed values in one SetSettingsTransaction.
 * TryMigrateState copies an old versioned settings save, upgraded through the SaveData Convert
 * chain, into the store once. The static properties read through the singleton.
 */
using UnityEngine;
using aldetor.savegame;
using aldetor.config;
using aldetor.util;
using aldetor.transaction;
using System;


namespace aldetor {
    public class SettingsManager : ISaveGameDataManager {

        /// <summary>
        /// Version 1 layout; later versions repeat its fields and add new ones, and each Convert
        /// hands the previous version's converter to SaveGameUtil.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameData {
            public override int Version {
                get {
                    return 1;
                }
            }

            public static SaveData_v01 Convert(object _obj) {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }           

            public bool    PaueGameInMenu;
            public bool    DisableDamageNumbers;
            public bool    RegisteredForNotifications;
            public bool    DisableNotifications;
        }

        [Serializable]
        public class SaveData_v02 : ISaveGameData {
            public override int Version {
                get {
                    return 2;
                }
            }

            public static SaveData_v02 Convert(object _obj) {
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
            public bool    PaueGameInMenu;
            public bool    DisableDamageNumbers;
            public bool    RegisteredForNotifications;
            public bool    DisableNotifications;

            /// <summary>
            /// Added in version 2.
            /// </summary>
            public float       SFXVolume;
            public float       MusicVolume;
            public string       BackgroundMusic;
        }

        [Serializable]
        public class SaveData_v03 : ISaveGameData {
            public override int Version {
                get {
                    return 3;
                }
            }

            public static SaveData_v03 Convert(object _obj) {
                return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
            }
            public bool    PaueGameInMenu;
            public bool    DisableDamageNumbers;
            public bool    RegisteredForNotifications;
            public bool    DisableNotifications;

            public float       SFXVolume;
            public float       MusicVolume;
            public string       BackgroundMusic;
            /// <summary>
            /// Added in version 3.
            /// </summary>
            public bool         PreventSleepMode = false;
        }

        
        /// <summary>
        /// Version 4 switches the base class to SaveGameDataV3 and gives the volumes a default of
        /// 0.8.
        /// </summary>
        [Serializable]
        public class SaveData_v04 : SaveGameDataV3 {
            public override int Version {
                get {
                    return 4;
                }
            }

            public static SaveData_v04 Convert(object _obj) {
                return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
            }


            public bool    PaueGameInMenu;
            public bool    DisableDamageNumbers;
            public bool    RegisteredForNotifications;
            public bool    DisableNotifications;

            public float       SFXVolume = 0.8f;
            public float       MusicVolume = 0.8f;
            public string       BackgroundMusic;
            public bool         PreventSleepMode = false;
        }

        /// <summary>
        /// One named setting. The constructor reads the store once into cachedValue, so
        /// TransactionDBManager must be ready before SettingsManager is first created.
        /// </summary>
        public class CachedSettingsValue<T> {
            public CachedSettingsValue(string _name, T _default) {
                name = _name;
                defaultValue = _default;
                dirty = false;
                cachedValue = TransactionDBManager.Instance.Inventory.settings.Get(name, defaultValue);
            }

            public bool IsDirty {
                get {
                    return dirty;
                }
            }

            /// <summary>
            /// Returns the cached value even when not dirty, in which case it is the value read at
            /// construction; Sync only calls it for dirty settings.
            /// </summary>
            public T GetValue() { return cachedValue; }

            /// <summary>
            /// While not dirty, every read goes to the store with the default passed along. Setting
            /// marks it dirty, and nothing here clears the flag, so a value once set is served from
            /// the cache and sent again on every later Sync.
            /// </summary>
            public T Value {
                get {
                    if (dirty) {
                        return cachedValue;
                    }
                    return TransactionDBManager.Instance.Inventory.settings.Get(name, defaultValue);
                }
                set {
                    cachedValue = value;
                    dirty = true;
                }
            }

            private string      name;
            private bool        dirty;
            private T           defaultValue;
            private T           cachedValue;
        }

        /// <summary>
        /// These key names must match the keys written by TryMigrateState and Sync.
        /// </summary>
        private CachedSettingsValue<bool>       disableDamageNumbers = new CachedSettingsValue<bool>("disableDamageNumbers", false);
        private CachedSettingsValue<bool>       disabledNotifications = new CachedSettingsValue<bool>("disabledNotifications", false);

        /// <summary>
        /// Stored as double and exposed as float; 0.7 is the default passed to the store lookup.
        /// </summary>
        private CachedSettingsValue<double>     sfxVolume = new CachedSettingsValue<double>("sfxVolume", 0.7);
        private CachedSettingsValue<double>     musicVolume = new CachedSettingsValue<double>("musicVolume", 0.7);
        private CachedSettingsValue<string>     currentBackgroundMusic = new CachedSettingsValue<string>("currentBackgroundMusic", null);
        private CachedSettingsValue<bool>       preventSleepMode = new CachedSettingsValue<bool>("preventSleepMode", false);
        private CachedSettingsValue<bool>       capFps = new CachedSettingsValue<bool>("capFps", false);

        /// <summary>
        /// Field initializers run before this constructor, so every cached value has already read
        /// the store.
        /// </summary>
        private SettingsManager() {
            restoreState();
        }

        //ISaveGameDataManager
        public bool supportsRefresh() {
            return true;
        }

        public void RefreshData() {
            restoreState();
        }

        public void SaveData() {
            saveState();
        }
        

        /// <summary>
        /// Upgrades any older settings layout to version 4.
        /// </summary>
        public static SaveData_v04 ConvertSaveGame(object _obj) {
            return SaveData_v04.Convert(_obj);
        }

        static private SettingsManager  instance = null;
		public static SettingsManager	Instance
		{
			get {
				if (instance == null) {
					instance = new SettingsManager();
				}
				return instance;
			}
		}

        private void restoreState() {
            
        }

        private void saveState() {
        }

        /// <summary>
        /// Migrates the legacy "SET" file once. The file is marked deleted only once the
        /// transaction is applied. capFps has no legacy field and
        /// keeps its default.
        /// </summary>
        public void TryMigrateState() {
            // The migration flag is checked first so an already migrated save is never read again;
            // if CanApply refuses, a later call tries again.
            if (TransactionDBManager.Instance.Statistics.migration.IsMigrated("SET") == false) {
                if (SaveGameUtil.ExistsFile("SET")) {
                    SaveGameDataV3      state = SaveGameManager.Instance.GetState(this);
                    // The state from the save manager is upgraded to version 4, so every field
                    // read below exists.
                    SaveData_v04        data = ConvertSaveGame(state);
                    MigrateSettingsTransaction  txn = new MigrateSettingsTransaction();
                    txn.Set("disableDamageNumbers", data.DisableDamageNumbers);
                    txn.Set("disabledNotifications", data.DisableNotifications);
                    txn.Set("sfxVolume", data.SFXVolume);
                    txn.Set("musicVolume", data.MusicVolume);
                    txn.Set("currentBackgroundMusic", data.BackgroundMusic);
                    txn.Set("preventSleepMode", data.PreventSleepMode);
                    if (TransactionDBManager.Instance.CanApply(txn)) {
                        TransactionDBManager.Instance.ApplyTransaction(txn);
                        SaveGameUtil.MarkFileDeleted("SET");
                    }
                }
            }
        }

        /// <summary>
        /// Collects only dirty settings; when none are dirty, no transaction is applied.
        /// </summary>
        public void Sync() {
            SetSettingsTransaction      sgTxn = new SetSettingsTransaction();
            TransactionDBManager        tmgr = TransactionDBManager.Instance;
            if (disableDamageNumbers.IsDirty) {
                sgTxn.Set("disableDamageNumbers", disableDamageNumbers.GetValue());
            }
            if (disabledNotifications.IsDirty) {
                sgTxn.Set("disabledNotifications", disabledNotifications.GetValue() );
            }
            
            
            if (sfxVolume.IsDirty) {
                sgTxn.Set("sfxVolume", sfxVolume.GetValue());
            }
            if (musicVolume.IsDirty) {
                sgTxn.Set("musicVolume", musicVolume.GetValue());
            }
            if (currentBackgroundMusic.IsDirty) {
                sgTxn.Set("currentBackgroundMusic", currentBackgroundMusic.GetValue());
            }
            if (preventSleepMode.IsDirty) {
                sgTxn.Set("preventSleepMode", preventSleepMode.GetValue());
            }
            if (capFps.IsDirty) {
                sgTxn.Set("capFps", capFps.GetValue());
            }

            if (sgTxn.Changes > 0) {
                tmgr.ApplyTransaction(sgTxn);
            }

        }
        
        /// <summary>
        /// Float widens to double on set and is cast back on get.
        /// </summary>
        public float SFXVolume {
            get { return (float) sfxVolume.Value; }
            set { sfxVolume.Value = value;  }
        }

        public float MusicVolume {
            get { return (float) musicVolume.Value; }
            set { musicVolume.Value = value;  }
        }

        /// <summary>
        /// Read-only; change it with SetBackgroundMusic.
        /// </summary>
        public string   CurrentBackgroundMusicId {
            get { return currentBackgroundMusic.Value; }
        }

        /// <summary>
        /// Stores the track id, not the config; _music must not be null.
        /// </summary>
        public void SetBackgroundMusic(MusicTrackConfig _music) {
            currentBackgroundMusic.Value = _music.Id;
        }

        

        /// <summary>
        /// Always true; no stored setting backs it.
        /// </summary>
        public static bool   PauseGameInMenu {
            get {
                return true;
            }
        }

        /// <summary>
        /// Static accessors create the singleton on first use.
        /// </summary>
        public static bool  DisableDamageNumbers {
            get {
                return Instance.disableDamageNumbers.Value;
            }
        }

        public static bool PreventSleepMode {
            get {
                return Instance.preventSleepMode.Value;
            }
        }


        public static bool  DisabledNotifications {
            get {
                return Instance.disabledNotifications.Value;
            }
        }

        public static bool CapFps {
            get {
                return Instance.capFps.Value;
            }
        }

        /// <summary>
        /// Setters only change the cache; call Sync to persist.
        /// </summary>
        public void SetDisableDamageNumbers(bool _val) {
            this.disableDamageNumbers.Value = _val;
        }

        public void SetPreventSleepMode(bool _val) {
            this.preventSleepMode.Value = _val;
        }

        public void SetDisabledNotifications(bool _val) {
            this.disabledNotifications.Value = _val;
        }

        public void SetCapFps(bool _val) {
            this.capFps.Value = _val;
        }
    }
}
