/*
 * Decides which promotions are active and keeps that set current. InitCo loads the promotion
 * configs and Initialize hooks a realtime tick. CheckActivePromotion ends promotions whose stop
 * condition or timer has run out, then starts new ones whose condition holds, at most one per
 * group. Active state, counts and the daily popup mark live in the transaction inventory, which
 * this class reads directly and changes only through transactions. ActivePromotions filters the
 * stored list against the loaded configs, so nothing counts as active until InitCo has filled
 * them, and subscribers learn of changes through PromotionsUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.savegame;
using aldetor.util;
using aldetor.config;
using aldetor.transaction;

namespace aldetor {
    public class PromotionManager : ISaveGameDataManager {

        /// <summary>
        /// Created on first access of Instance; the private constructor keeps it the only instance.
        /// </summary>
        static private PromotionManager	instance = null;
		public static PromotionManager	Instance
		{
			get {
				if (instance == null) {
					instance = new PromotionManager();
				}
				return instance;
			}
		}

        /// <summary>
        /// Filled by InitCo; null until then, so GetById returns null and ActivePromotions stays
        /// empty.
        /// </summary>
        private PromotionConfig[]       promotionConfigs;
        /// <summary>
        /// Guards Initialize so the realtime callback is registered only once.
        /// </summary>
        private bool                    initialized = false;

        private PromotionManager() {
            
        }

        /// <summary>
        /// Upgrades a stored object of any older layout to version 3 through the Convert chain
        /// below.
        /// </summary>
        public static SaveData_v03 ConvertSaveGame(object _obj) {
            return SaveData_v03.Convert(_obj);
        }

        private void restoreState() {
            
        }

        private SaveGameDataV3 getSaveGame() {
            return null;
        }

        private void saveState() {
        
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
        /// True only when some promotion is active, the highest sector has reached the unlock
        /// sector, and the stored no-popup mark falls on a different local calendar day than now.
        /// Example: a mark set at 22:00 hides the popup until local midnight; the cleared mark
        /// (year 1) never matches today, so the popup can show.
        /// </summary>
        public bool CanShowPopupToday {
            get {
                if (ActivePromotions.Count <= 0) {
                    return false;
                }
                if (GameProgressManager.Instance.HighestSector < GlobalConfig.Instance.PromoConfig.UnlockSector) {
                    return false;
                }
                DateTime    now = DateTime.Now;
                DateTime    nextT = TransactionDBManager.Instance.Inventory.promo.DontShowPopupToday;
                if (now.Year != nextT.Year || now.Month != nextT.Month || now.Day != nextT.Day) {
                    return true;
                }
                return false;
            }  
        }

        /// <summary>
        /// Stores the current local time to hide the popup for the rest of today, or the default
        /// DateTime to clear the mark; both go through a transaction so the change lands in the
        /// inventory.
        /// </summary>
        public void SetDontShowPopupToday(bool _dontShow) {
            if (_dontShow) {
                MarkPromoPopupTransaction   txn =   new MarkPromoPopupTransaction(DateTime.Now);
                TransactionDBManager.Instance.ApplyTransaction(txn);
            } else {
                MarkPromoPopupTransaction   txn = new MarkPromoPopupTransaction(new DateTime());
                TransactionDBManager.Instance.ApplyTransaction(txn);
            }
        }

        /// <summary>
        /// Coroutine: configs must be loaded before restoreState and before anything calls GetById;
        /// the end-of-frame waits spread the work over frames.
        /// </summary>
        public IEnumerator InitCo() {
            AsyncConfigLoader<PromotionConfig> configLoader = new AsyncConfigLoader<PromotionConfig>();
            yield return configLoader.LoadCo();
            promotionConfigs = configLoader.Data;
            yield return new UnityEngine.WaitForEndOfFrame();
            restoreState();
            yield return new UnityEngine.WaitForEndOfFrame();
        }

        /// <summary>
        /// Call once after setup; repeated calls are ignored.
        /// </summary>
        public void Initialize() {
            if (initialized == false) {
                initialized = true;
                TimeManager.Instance.AddRealtimeCallback(onUpdate);
            }
        }
        
        /// <summary>
        /// Runs every realtime tick but only triggers the full CheckActivePromotion pass when some
        /// timed promotion (Duration &gt; 0) is past its UTC end; untimed ones are never tested
        /// here.
        /// </summary>
        private void onUpdate(float _dt) {
            List<PromotionState>    activePromos = this.ActivePromotions;
            bool    activeChanged = false;
            for(int i = 0; i < activePromos.Count; ++i) {
                PromotionState  promoState = activePromos[i];
                if (promoState != null) {
                    PromotionConfig promo = GetById(promoState.PromotionId);
                    if (promo != null && promo.Duration > 0.0f) {
                        if (promoState.End.Ticks < DateTime.UtcNow.Ticks) {
                            activeChanged = true;
                        }
                    }
                }
            }
            if (activeChanged) {
                CheckActivePromotion();
            }
        }

        /// <summary>
        /// Oldest stored layout; it derives from ISaveGameDataV2 while later versions use
        /// SaveGameDataV3.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameDataV2 {
            public List<PromotionState>   ActivePromotions = new List<PromotionState>();
            public Dictionary<string, int>   PromotionCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime>  PromotionDates = new Dictionary<string, DateTime>();
        
            public override int Version {
                get {
                    return 1;
                }
            }

            public static SaveData_v01 Convert(object _obj) {
                // Null previous converter: this is the start of the chain.
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        [Serializable]
        public class SaveData_v02 : SaveGameDataV3 {
            public List<PromotionState>   ActivePromotions = new List<PromotionState>();
            public Dictionary<string, int>   PromotionCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime>  PromotionDates = new Dictionary<string, DateTime>();
        
            public override int Version {
                get {
                    return 2;
                }
            }

            public static SaveData_v02 Convert(object _obj) {
                // Hands SaveGameUtil the version 1 converter as the previous step in the chain.
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }

        [Serializable]
        public class SaveData_v03 : SaveGameDataV3 {
            public List<PromotionState>   ActivePromotions = new List<PromotionState>();
            public Dictionary<string, int>   PromotionCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime>  PromotionDates = new Dictionary<string, DateTime>();
            /// <summary>
            /// Only field added in version 3; it holds the moment the popup was hidden.
            /// </summary>
            public DateTime     DontShowPopupToday;
            public override int Version {
                get {
                    return 3;
                }
            }

            public static SaveData_v03 Convert(object _obj) {
                return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
            }
        }

        /// <summary>
        /// Counts and times come straight from the inventory promo store.
        /// </summary>
        public int GetPromotionCount() {
            return TransactionDBManager.Instance.Inventory.promo.GetPromotionCount();
        }

        public int GetPromotionCount(PromotionConfig _config) {
            return TransactionDBManager.Instance.Inventory.promo.GetPromotionCount(_config);
        }

        public DateTime GetPromotionTime(PromotionConfig _config) {
            return TransactionDBManager.Instance.Inventory.promo.GetPromotionTime(_config);
        }

        public event Action PromotionsUpdated;

        /// <summary>
        /// activatePromotion passes the default DateTime as End for untimed promotions.
        /// </summary>
        [Serializable]
        public class PromotionState {
            public string PromotionId;
            public DateTime Started;
            public DateTime End;
        }

        /// <summary>
        /// Builds a fresh list on every access from the inventory: entries whose id has no loaded
        /// config are dropped, and for a repeated id only the first entry is kept. Example: stored
        /// [A, B, A, X] with configs for A and B yields [A, B]. Adding to the returned list
        /// activates nothing.
        /// </summary>
        public List<PromotionState> ActivePromotions {
            get {
                List<PromotionState>    activePromos = new List<PromotionState>();
                ReadOnlyCollection<PromotionState>    ipromos = TransactionDBManager.Instance.Inventory.promo.Active;
                HashSet<string>         encountered = new HashSet<string>();
                for(int i = 0; i < ipromos.Count; ++i) {
                    if (GetById(ipromos[i].PromotionId) != null) {
                        if (encountered.Contains(ipromos[i].PromotionId) == false) {
                            activePromos.Add(ipromos[i]);
                            encountered.Add(ipromos[i].PromotionId);
                        }
                    }
                }
                return activePromos;
            }
        }

        /// <summary>
        /// Returns null when the id is not active or has no loaded config.
        /// </summary>
        public PromotionState GetPromotionState(string _id) {
            List<PromotionState>    activePromos = this.ActivePromotions;
            for(int i = 0; i < activePromos.Count; ++i) {
                if (activePromos[i].PromotionId == _id) {
                    return activePromos[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing if the id is already active. Duration is in seconds: Duration 3600 gives
        /// End one hour after start in UTC; zero or less leaves End at the default DateTime, which
        /// the expiry checks skip.
        /// </summary>
        private void activatePromotion(PromotionConfig _promo) {
            List<PromotionState>    activePromos = this.ActivePromotions;
            for(int i = 0; i < activePromos.Count; ++i) {
                if (activePromos[i].PromotionId == _promo.Id) {
                    return;
                }
            }

            DateTime    startTime = DateTime.UtcNow;
            DateTime    endTime = new DateTime();
            if (_promo.Duration > 0.0f) {
                endTime = DateTime.UtcNow.AddSeconds((double) _promo.Duration);
            }
            ActivatePromoTransaction    activeTxn = new ActivatePromoTransaction(_promo.Id, startTime, endTime);
            TransactionDBManager.Instance.ApplyTransaction(activeTxn);
        }

        private void deactivatePromo(PromotionConfig _promo) {
            // Records the end with the current UTC time.
            DeactivatePromoTransaction  txn = new DeactivatePromoTransaction(_promo.Id, DateTime.UtcNow);
            TransactionDBManager.Instance.ApplyTransaction(txn);
        }

        /// <summary>
        /// Linear search by id; null when configs are not loaded or no id matches.
        /// </summary>
        public PromotionConfig GetById(string _id) {
            if (promotionConfigs != null) {
                for(int i = 0; i < promotionConfigs.Length; ++i) {
                    if (promotionConfigs[i].Id == _id) {
                        return promotionConfigs[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Works in order: collect what is active, end finished promotions, re-read the active set,
        /// then start eligible ones. Saves and raises PromotionsUpdated only if something changed.
        /// </summary>
        public void CheckActivePromotion() {
            HashSet<PromotionGroup>     activeGroups = new HashSet<PromotionGroup>();
            HashSet<string>             activeIds = new HashSet<string>();
            for(int i = 0; i < this.ActivePromotions.Count; ++i) {
                PromotionConfig     config   = GetById(this.ActivePromotions[i].PromotionId);
                if (config.Group != PromotionGroup.None) {
                    activeGroups.Add(config.Group);
                }
                activeIds.Add(this.ActivePromotions[i].PromotionId);
            }


            // A promotion ends when its stop condition holds while its start condition no longer
            // does, or when it is timed and its UTC end has passed.
            bool    activePromosChanged = false;
            for(int i = 0; i < promotionConfigs.Length;++i) {
                PromotionConfig     config  = promotionConfigs[i];
                if (activeIds.Contains(config.Id)) {
                    bool    removePromo = false;
                    if (config.HasStopCondition) {
                        if (config.StopCondition.Evaluate(null) == true) {
                            if (config.Condition.Evaluate(null) == false) {
                                removePromo = true;
                            }
                            }
                    }
                    if (config.Duration > 0.0f) {
                        PromotionState pstate = this.GetPromotionState(config.Id);
                        if (pstate != null) {
                            if (pstate.End.Ticks < DateTime.UtcNow.Ticks) {
                                removePromo = true;
                            }
                        }
                    }
                    if (removePromo) {
                        deactivatePromo(config);
                        activePromosChanged = true;
                    }
                }
            }

            // Rebuilt after deactivation, since that changes the stored active list and freed
            // groups must be available below.
            activeGroups.Clear();
            activeIds.Clear();
            for(int i = 0; i < this.ActivePromotions.Count; ++i) {
                PromotionConfig     config   = GetById(this.ActivePromotions[i].PromotionId);
                if (config.Group != PromotionGroup.None) {
                    activeGroups.Add(config.Group);
                }
                activeIds.Add(this.ActivePromotions[i].PromotionId);
            }


            // A group is marked taken as soon as a config qualifies, so within one group only the
            // first qualifying config in array order starts; configs with group None are never
            // blocked.
            List<PromotionConfig>   addPromo = new List<PromotionConfig>();
            for(int i = 0; i < promotionConfigs.Length;++i) {
                PromotionConfig     config  = promotionConfigs[i];
                
                if (activeIds.Contains(config.Id) == false) {
                    if (config.Group != PromotionGroup.None && activeGroups.Contains(config.Group)) {
                        continue;
                    }
                    if (config.Condition.Evaluate(null) == true) {
                        addPromo.Add(config);
                        activeGroups.Add(config.Group);
                    }
                }
            }

            // Activation happens after the scan, so the stored list does not change while
            // deciding.
            if (addPromo.Count > 0) {
                foreach(PromotionConfig config in addPromo) {
                    activatePromotion(config);
                    activeGroups.Add(config.Group);
                    activeIds.Add(config.Id);
                }
                activePromosChanged = true;
            }

            if (activePromosChanged) {
                saveState();
                if (PromotionsUpdated != null) {
                    PromotionsUpdated();
                }
            }
        }

        /// <summary>
        /// Returns the replacement from the first active promotion that lists _orig as an original,
        /// or _orig itself when none does; the result is an item, not a bool.
        /// </summary>
        public PremiumShopItemConfig IsExchanged(PremiumShopItemConfig _orig) {
            for(int i = 0; i < ActivePromotions.Count; ++i) {
                PromotionState    state = ActivePromotions[i];
                PromotionConfig   config = this.GetById(state.PromotionId);
                for(int j = 0; j < config.ExchangedPremiumItems.Count; ++j) {
                    if (config.ExchangedPremiumItems[j].Original == _orig) {
                        return config.ExchangedPremiumItems[j].Replacement;
                    }                    
                }
            }
            return _orig;
        }

    }
}
