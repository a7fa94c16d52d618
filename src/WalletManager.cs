/*
 * Keeps the wallet's save-file layouts from version 1 to 12, with one Convert step per layout that
 * upgrades it to the next, and uses them to move an old wallet save into the transaction database.
 * A singleton gives access to balances, item counts and shop and ad statistics. All of these are
 * read live from TransactionDBManager rather than held here. Callers raise the events through the
 * Notify methods when balances or inventory change. TryMigrateState ties the parts together: it
 * reads the saved state, upgrades it to SaveData_v12 through the Convert chain, and turns it into
 * one migration transaction.
 */
using aldetor.savegame;
using aldetor.transaction;
using System;
using System.Collections.Generic;
using aldetor.util;

namespace aldetor
{   
    /// <summary>
    /// Serves as the save-game manager handed to SaveGameManager.GetState in TryMigrateState.
    /// </summary>
    public class WalletManager : ISaveGameDataManager
    {
        /// <summary>
        /// Selects which balance GetCurrency returns.
        /// </summary>
        public enum Currency
        {
            Credits,
            Crystals,
            DarkMatter
        }

        /// <summary>
        /// Kind of a stored transaction command; SaveData_v12.Convert copies the value unchanged
        /// when v1 commands become v2.
        /// </summary>
        public enum TransactionCmdType
        {
            AddCredits,
            AddCollectedDarkMatter,
            AddMediKit,
            AddMissileStorm,
            ClearAndAddDarkMatter,
            AddDiamonds,
            AddScrap,
            AddItems,
            AddDarkMatter
        }

        /// <summary>
        /// Command with a type and one amount, as stored in the Transactions maps of layouts v04 to
        /// v12.
        /// </summary>
        [Serializable]
        public class TransactionCmd_v01
        {
            public TransactionCmdType Type;
            public double             Amount = 0.0;
        }

        /// <summary>
        /// Adds a per-item amount list to the command; commands converted from v01 get an empty
        /// list, because the converter sets only Type and Amount.
        /// </summary>
        [Serializable]
        public class TransactionCmd_v02
        {
            public TransactionCmdType Type;
            public double             Amount = 0.0;
            public List<KeyValuePair<ConsumableItemType, double>> Items = new List<KeyValuePair<ConsumableItemType, double>>();
        }

        /// <summary>
        /// Each member's number follows its position, so inserting or reordering members changes
        /// the numbers of all later ones, which matters wherever these values are stored by number.
        /// </summary>
        public enum ConsumableItemType : int
        {
            // gets enumerated starting at 0
            Credits_x2_4h = 0,
            MG_Damage_x2_4h,
            HyperDrive_120sec,
            RepairKit,
            BountyRush_x5,
            TimeWarp_24h,
            Credits_x2_20min,
            Credits_x2_12h,
            MG_Damage_x2_20min,
            MG_Damage_x2_12h,
            HyperDrive_4min,
            TimeWarp_4h,
            TimeWarp_12h,
            HyperDrive_30sec,
            None,
            ShipToken_Advanced,
            ShipToken_Ultimate,
            Scrap,
            Halloween_2017,
            Friend_Token,
            Christmas_2017,
            Christmas_2017_EP,
            Birthday_2018,
            Birthday_2018_EP,
            Halloween_reroll_2018,
            Halloween_reroll_2018_EP,
            Radogen_Dust,
            Radogen_Shard,
            Radogen_Core,
            Gradon_Dust,
            Gradon_Shard,
            Gradon_Core,
            Berium_Dust,
            Berium_Shard,
            Berium_Core,
            Techtree_Event_EP,
            Techtree_Event_Keys,
            StPatrick_2018,
            StPatrick_2018_EP,
            MineralKey_1,
            MineralKey_2,
            Supernova_Key,
            Supernova_EP,
            DarkMoon_Key,
            DarkMoon_EP,
            Milkyway_Key,
            Milkyway_EP,
            Regular_EP_Doubler,
            Singularity_Key,
            Singularity_EP,
        }

        /// <summary>
        /// Oldest layout, holding three balances only. Its Convert passes null as the second
        /// argument, so the chain of converters ends here.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameData
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;

            /// <summary>
            /// Layout number of this class; each later layout returns one higher.
            /// </summary>
            public override int Version
            {
                get { return 1; }
            }
            
            public static WalletManager.SaveData_v01 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v01>(_obj, null);
            }
        }

        /// <summary>
        /// Adds missile and medkit counts and the free-gift time; MedKits starts at 3 when a new
        /// object is built.
        /// </summary>
        [Serializable]
        public class SaveData_v02 : ISaveGameData
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;

            public override int Version
            {
                get { return 2; }
            }
            
            public static WalletManager.SaveData_v02 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v02>(_obj, WalletManager.SaveData_v01.Convert);
            }
        }

        /// <summary>
        /// Adds CollectedDarkMatter; otherwise the same as v02.
        /// </summary>
        [Serializable]
        public class SaveData_v03 : ISaveGameData
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;

            public override int Version
            {
                get { return 3; }
            }
            
            public static WalletManager.SaveData_v03 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v03>(_obj, WalletManager.SaveData_v02.Convert);
            }
        }

        /// <summary>
        /// Adds the Transactions map of commands keyed by string.
        /// </summary>
        [Serializable]
        public class SaveData_v04 : ISaveGameData
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();

            public override int Version
            {
                get { return 4; }
            }
            
            public static WalletManager.SaveData_v04 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v04>(_obj, WalletManager.SaveData_v03.Convert);
            }
        }

        /// <summary>
        /// Same fields as v04 under the ISaveGameDataV2 base.
        /// </summary>
        [Serializable]
        public class SaveData_v05 : ISaveGameDataV2
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            
            public override int Version
            {
                get { return 5; }
            }
            
            public static WalletManager.SaveData_v05 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v05>(_obj, WalletManager.SaveData_v04.Convert);
            }
        }

        /// <summary>
        /// Adds premium purchase counts and last purchase dates, both keyed by the same string;
        /// TryMigrateState pairs them by that key.
        /// </summary>
        [Serializable]
        public class SaveData_v06 : ISaveGameDataV2
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            
            public Dictionary<string, int>      PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            
            public override int Version
            {
                get { return 6; }
            }
            
            public static WalletManager.SaveData_v06 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v06>(_obj, WalletManager.SaveData_v05.Convert);
            }
        }

        /// <summary>
        /// Adds the list of dark matter purchase times.
        /// </summary>
        [Serializable]
        public class SaveData_v07 : ISaveGameDataV2
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            
            public Dictionary<string, int>      PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            public List<DateTime> DarkMatterPurchases = new List<DateTime>();
            
            public override int Version
            {
                get { return 7; }
            }
            
            public static WalletManager.SaveData_v07 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v07>(_obj, WalletManager.SaveData_v06.Convert);
            }
        }

        /// <summary>
        /// Same fields as v07 under the SaveGameDataV3 base, which every later layout keeps.
        /// </summary>
        [Serializable]
        public class SaveData_v08 : SaveGameDataV3
        {
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int    MissileStorm;
            public int    MedKits = 3;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            
            public Dictionary<string, int>      PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            public List<DateTime> DarkMatterPurchases = new List<DateTime>();
            
            public override int Version
            {
                get { return 8; }
            }
            
            public static WalletManager.SaveData_v08 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v08>(_obj, WalletManager.SaveData_v07.Convert);
            }
        }

        /// <summary>
        /// Adds Scrap as a double balance.
        /// </summary>
        [Serializable]
        public class SaveData_v09 : SaveGameDataV3
        {
            public double   Credits;
            public double   Diamonds;
            public double   DarkMatter;
            public double   CollectedDarkMatter;
            public int      MissileStorm;
            public int      MedKits = 3;
            public DateTime LastFreeGift;
            public double   Scrap;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            
            public Dictionary<string, int>      PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            public List<DateTime> DarkMatterPurchases = new List<DateTime>();
            
            public override int Version
            {
                get { return 9; }
            }
            
            public static WalletManager.SaveData_v09 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v09>(_obj, WalletManager.SaveData_v08.Convert);
            }
        }

        /// <summary>
        /// Adds the FreeGiftViews timestamps.
        /// </summary>
        [Serializable]
        public class SaveData_v10 : SaveGameDataV3
        {
            public double   Credits;
            public double   Diamonds;
            public double   DarkMatter;
            public double   CollectedDarkMatter;
            public int      MissileStorm;
            public int      MedKits = 3;
            public DateTime LastFreeGift;
            public double   Scrap;
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            
            public Dictionary<string, int>      PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            public List<DateTime> DarkMatterPurchases = new List<DateTime>();
            
            public TimestampMarkerList FreeGiftViews = new TimestampMarkerList();
            
            public override int Version
            {
                get { return 10; }
            }
            
            public static WalletManager.SaveData_v10 Convert (object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v10>(_obj, WalletManager.SaveData_v09.Convert);
            }
        }

        /// <summary>
        /// Adds the Inventory map and sets every collection in a constructor, so a new object
        /// starts with 3 repair kits, while MedKits itself no longer has a default.
        /// </summary>
        [Serializable]
        public class SaveData_v11 : SaveGameDataV3
        {
            public double   Credits;
            public double   Diamonds;
            public double   DarkMatter;
            public double   CollectedDarkMatter;
            public int      MedKits;
            public int      MissileStorm;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions;
            
            public Dictionary<string, int>      PremiumPurchaseCounts;
            public Dictionary<string, DateTime> PremiumPurchaseDates;
            public List<DateTime>               DarkMatterPurchases;
            
            public double                         Scrap;
            public TimestampMarkerList            FreeGiftViews;
            public Dictionary<ConsumableItemType, int> Inventory;

            public SaveData_v11 ()
            {
                Transactions          = new Dictionary<string, TransactionCmd_v01>();
                PremiumPurchaseCounts = new Dictionary<string, int>();
                PremiumPurchaseDates  = new Dictionary<string, DateTime>();
                DarkMatterPurchases   = new List<DateTime>();
                
                FreeGiftViews         = new TimestampMarkerList();
                Inventory             = new Dictionary<ConsumableItemType, int>{ {ConsumableItemType.RepairKit, 3}};        
            }
            
            public override int Version
            {
                get { return 11; }
            }
            
            /// <summary>
            /// Upgrades through v10 first, then folds the old counters into Inventory, adding to
            /// any count already there: missile storms become HyperDrive_120sec items and medkits
            /// become RepairKit items. For example, MissileStorm 2 with no HyperDrive_120sec entry
            /// gives an entry of 2 and sets MissileStorm to 0.
            /// </summary>
            public static WalletManager.SaveData_v11 Convert (object _obj)
            {
                var saveData = SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v11>(_obj, WalletManager.SaveData_v10.Convert);
                
                if (saveData.MissileStorm > 0)
                {
                    if (saveData.Inventory.ContainsKey(ConsumableItemType.HyperDrive_120sec))
                        saveData.Inventory[ConsumableItemType.HyperDrive_120sec] += saveData.MissileStorm;
                    else
                        saveData.Inventory.Add(ConsumableItemType.HyperDrive_120sec, saveData.MissileStorm);
                    
                    // Zeroing the counter means a second pass over the same object adds nothing
                    // more.
                    saveData.MissileStorm = 0;
                }
                
                // A zero or negative count is left as it is and adds no entry.
                if (saveData.MedKits > 0)
                {
                    if (saveData.Inventory.ContainsKey(ConsumableItemType.RepairKit))
                        saveData.Inventory[ConsumableItemType.RepairKit] += saveData.MedKits;
                    else
                        saveData.Inventory.Add(ConsumableItemType.RepairKit, saveData.MedKits);
                    
                    saveData.MedKits = 0;
                }
                
                return saveData;
            }
        }
        
        /// <summary>
        /// Drops MissileStorm and MedKits, which the v11 step zeroes after moving them into
        /// Inventory, and adds TransactionsV2 for commands with item lists.
        /// </summary>
        [Serializable]
        public class SaveData_v12 : SaveGameDataV3
        {
            public double   Credits;
            public double   Diamonds;
            public double   DarkMatter;
            public double   CollectedDarkMatter;
            public DateTime LastFreeGift;
            public Dictionary<string, TransactionCmd_v01> Transactions;
            public Dictionary<string, TransactionCmd_v02> TransactionsV2;
            
            public Dictionary<string, int>      PremiumPurchaseCounts;
            public Dictionary<string, DateTime> PremiumPurchaseDates;
            public List<DateTime>               DarkMatterPurchases;
            
            public double                         Scrap;
            public TimestampMarkerList            FreeGiftViews;
            public Dictionary<ConsumableItemType, int> Inventory;

            public SaveData_v12 ()
            {
                Transactions          = new Dictionary<string, TransactionCmd_v01>();
                TransactionsV2        = new Dictionary<string, TransactionCmd_v02>();
                PremiumPurchaseCounts = new Dictionary<string, int>();
                PremiumPurchaseDates  = new Dictionary<string, DateTime>();
                DarkMatterPurchases   = new List<DateTime>();
                
                FreeGiftViews         = new TimestampMarkerList();
                Inventory             = new Dictionary<ConsumableItemType, int>{ {ConsumableItemType.RepairKit, 3}};        
            }
            
            public override int Version
            {
                get { return 12; }
            }
            
            /// <summary>
            /// Upgrades through v11 first, then copies every v1 command into TransactionsV2 under
            /// the same key and moves Scrap into Inventory.
            /// </summary>
            public static WalletManager.SaveData_v12 Convert (object _obj)
            {
                var saveData = SaveGameUtil.ConvertSaveGame<WalletManager.SaveData_v12>(_obj, WalletManager.SaveData_v11.Convert);
                
                // migrate old transactions to v2, because v1 ones are obsolete
                foreach (var transactionCmd in saveData.Transactions)
                {
                    var transactionV1  = transactionCmd.Value;
                    var transactionV2 = new TransactionCmd_v02
                    {
                        Type   = transactionV1.Type,
                        Amount = transactionV1.Amount
                    };
                    
                    // Dictionary.Add throws if TransactionsV2 already holds the key, so a key
                    // present in both maps ends the conversion with an exception.
                    saveData.TransactionsV2.Add(transactionCmd.Key, transactionV2);
                }
                
                // Clearing the v1 map after copying means a repeat pass finds nothing to copy
                // again.
                saveData.Transactions.Clear();
                
                if (saveData.Scrap > 0.0)
                {
                    if (saveData.Inventory.ContainsKey(ConsumableItemType.Scrap))
                    {
                        // The cast drops the fraction, so Scrap 12.7 adds 12 items.
                        saveData.Inventory[ConsumableItemType.Scrap] += (int) saveData.Scrap;
                    }
                    else
                    {
                        saveData.Inventory.Add(ConsumableItemType.Scrap, (int) saveData.Scrap);
                    }
                }
                
                // Runs whether or not anything was moved, so Scrap is always 0 in the result.
                saveData.Scrap = 0.0;
                
                return saveData;
            }
        }
        
        /// <summary>
        /// Single shared instance, created on the first read of Instance.
        /// </summary>
        private static WalletManager instance;
        
        /// <summary>
        /// Private, so Instance is the only way to obtain the manager.
        /// </summary>
        private WalletManager()
        {
        }

        public static WalletManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new WalletManager();

                return instance;
            }
        }

        /// <summary>
        /// Entry point for stored wallet state; it always returns the newest layout, v12, by
        /// running the v12 converter and through it the chain of earlier ones.
        /// </summary>
        public static SaveData_v12 ConvertSaveGame(System.Object _obj)
        {
            return SaveData_v12.Convert(_obj);
        }
        
        
        #region ISaveGameDataManager implementation

        public bool supportsRefresh ()
        {
            return true;
        }
        
        public void RefreshData ()
        {
            restoreState();
        }
        
        public void SaveData ()
        {
        }
        
        private void restoreState ()
        {
        }
        
        private SaveGameDataV3 getSaveGame ()
        {
            return null;
        }
        
        private void saveState ()
        {
        }

        #endregion

        /// <summary>
        /// Moves the file-based wallet into the transaction database. It acts only when the "CUR"
        /// migration is not yet marked done and the "CUR" save file exists; otherwise it does
        /// nothing.
        /// </summary>
        public void TryMigrateState()
        {
            if (TransactionDBManager.Instance.Statistics.migration.IsMigrated("CUR") == false
                && SaveGameUtil.ExistsFile("CUR"))
            {
                // Passes this manager so SaveGameManager returns the state stored for it; the next
                // line brings that state up to the v12 layout.
                var state      = SaveGameManager.Instance.GetState(this);
                var SaveData_v12 = WalletManager.ConvertSaveGame(state);
                // Only the four balances, the inventory counts and the premium purchase statistics
                // go into the transaction; the other v12 fields are not carried into it.
                var migrationTransaction = new MigrateWalletTransaction(
                    SaveData_v12.Credits, SaveData_v12.Diamonds, SaveData_v12.DarkMatter, SaveData_v12.CollectedDarkMatter);
                
                foreach (var item in SaveData_v12.Inventory)
                {
                    migrationTransaction.AddItems(item.Key, item.Value);
                }
                
                foreach (var premiumPurchase in SaveData_v12.PremiumPurchaseCounts)
                {
                    // A count with no matching date gets the current UTC time as its last
                    // purchase; dates that have no count are never read.
                    var lastPurchase = DateTime.UtcNow;
                    if (SaveData_v12.PremiumPurchaseDates.ContainsKey(premiumPurchase.Key))
                        lastPurchase = SaveData_v12.PremiumPurchaseDates[premiumPurchase.Key];
                    
                    migrationTransaction.AddPremiumPurchase(premiumPurchase.Key, premiumPurchase.Value, lastPurchase);
                }
                
                // The transaction is applied only if the DB accepts it, and only then is the file
                // below marked deleted.
                if (TransactionDBManager.Instance.CanApply(migrationTransaction))
                {
                    TransactionDBManager.Instance.ApplyTransaction(migrationTransaction);
                    // Marked only after ApplyTransaction returns, so if the transaction is refused
                    // or throws, the file is left in place.
                    SaveGameUtil.MarkFileDeleted("CUR");
                }
            }   
        }
        
        #region IAPEvents

        /// <summary>
        /// Increase events carry the amount added; decrease events carry nothing.
        /// </summary>
        public event Action<double> CreditsIncreased;
        public event Action         CreditsDecreased;

        /// <summary>
        /// Raises the event only when a handler is subscribed; with no handlers the event is null
        /// and invoking it would throw.
        /// </summary>
        public void NotifyCreditsIncreased(double _amount)
        {
            if (CreditsIncreased != null)
                CreditsIncreased(_amount);
        }

        public void NotifyCreditsDecreased()
        {
            if (CreditsDecreased != null)
                CreditsDecreased();
        }

        /// <summary>
        /// Read from the transaction database on each access; this class holds no balances of its
        /// own.
        /// </summary>
        public double Credits
        {
            get
            {
                return TransactionDBManager.Instance.Inventory.Currencies.Credits;
            }
        }

        public event Action<double> DiamondsIncreased;
        public event Action         DiamondsDecreased;

        public void NotifyCrystalsIncreased(double _amount)
        {
            if (DiamondsIncreased != null)
                DiamondsIncreased(_amount);
        }

        public void NotifyCrystalsDecreased()
        {
            if (DiamondsDecreased != null)
                DiamondsDecreased();
        }

        public double Crystals
        {
            get
            {
                return TransactionDBManager.Instance.Inventory.Currencies.Crystals;
            }
        }
        
        public event Action<double> DarkMatterIncreased;
        public event Action         DarkMatterDecreased;

        public void NotifyDarkMatterIncreased(double _amount)
        {
            if (DarkMatterIncreased != null)
                DarkMatterIncreased(_amount);
        }

        public void NotifyDarkMatterDecreased()
        {
            if (DarkMatterDecreased != null)
                DarkMatterDecreased();
        }

        public double DarkMatter
        {
            get
            {
                return TransactionDBManager.Instance.Inventory.Currencies.DarkMatter;
            }
        }

        /// <summary>
        /// Collected dark matter total, read from the database like the other balances.
        /// </summary>
        public double CollectedDrakMatter
        {
            get
            {
                return TransactionDBManager.Instance.Inventory.Currencies.CollectedDarkMatter;
            }
        }

        /// <summary>
        /// Maps the enum to the matching balance property; a value outside the three defined
        /// members, such as an out-of-range cast int, falls through to 0.
        /// </summary>
        public double GetCurrency (Currency _currency)
        {
            switch (_currency) {
            case Currency.Credits:
                return Credits;
            case Currency.Crystals:
                return Crystals;
            case Currency.DarkMatter:
                return DarkMatter;
            }

            return 0;
        }
        
        #endregion
        
        #region Stats

        public int GetPremiumPurchaseCount()
        {
            return TransactionDBManager.Instance.Statistics.shop.GetPremiumPurchaseCount();
        }
        
        /// <summary>
        /// Looks up the statistic by the item's Id; a null item throws before the lookup.
        /// </summary>
        public int GetPremiumPurchaseCount(config.PremiumShopItemConfig _premiumItem)
        {
            return TransactionDBManager.Instance.Statistics.shop.GetPremiumPurchaseCount(_premiumItem.Id);
        }
        
        public DateTime GetLastPurchaseTime()
        {
            return TransactionDBManager.Instance.Statistics.shop.GetLastPurchaseTime();
        }
        
        public DateTime GetLastPurchaseTime(config.PremiumShopItemConfig _premiumItem)
        {
            return TransactionDBManager.Instance.Statistics.shop.GetLastPurchaseTime(_premiumItem.Id);
        }
        
        /// <summary>
        /// Counts ad views for free crystals inside the last TimeoutHours and returns how many of
        /// the CrystalViewCount allowance remain. With CrystalViewCount 5, TimeoutHours 24 and 3
        /// views in the past day, 2 remain; with 7 views, Max clamps the result to 0.
        /// </summary>
        public int GetFreeGiftAvailableCount()
        {
            var adPackageConfig = config.GlobalConfig.Instance.AdPackageConfig;
            var unlimitedTime   = DateTime.UtcNow.Subtract(TimeSpan.FromHours(adPackageConfig.TimeoutHours));
            
            var freeCrystalViewsCount = 0;
            var freeGiftViews = TransactionDBManager.Instance.Statistics.ads.FreeCrystalViews;
            for (int i = 0; i < freeGiftViews.Count; i++) 
            {
                // The view must be strictly later than the cutoff, so a view exactly TimeoutHours
                // old no longer counts against the allowance.
                if (freeGiftViews[i].CompareTo(unlimitedTime) > 0)
                {
                    freeCrystalViewsCount++;
                }
            }

            var freeGiftAvailableCount = UnityEngine.Mathf.Max(0, adPackageConfig.CrystalViewCount - freeCrystalViewsCount);
            return freeGiftAvailableCount;
        }

        #endregion
        
        #region Inventory
        
        /// <summary>
        /// Carries no data, so handlers read counts again through GetItemCount.
        /// </summary>
        public event Action InventoryChanged;
        
        public void NotifyInventoryChanged()
        {
            if (InventoryChanged != null)
                InventoryChanged();
        }
        
        /// <summary>
        /// Reads the count from the database's consumables on each call; nothing is cached here.
        /// </summary>
        public int GetItemCount(ConsumableItemType _type)
        {
            return TransactionDBManager.Instance.Inventory.Consumables.GetItemCount(_type);
        }
        
        #endregion
    }
}
