/*
 * Moves a legacy wallet into the inventory and shop statistics. The wallet holds four currency
 * amounts, consumable item counts, and premium purchases grouped by id with a count and a time.
 * The constructor takes the currencies, while AddItems and AddPremiumPurchase gather the rest. The
 * data is kept either as a DataStream layout or as a short-keyed JSON object with times as epoch
 * seconds. Apply overwrites the currencies, sets item counts, replays each purchase count times
 * into the shop statistics, and sets the "CUR" migration flag. CheckPreConditions rejects the
 * transaction once that flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction {
    
    public class MigrateWalletTransaction : TransactionV1 {
        private double credits;
        private double crystals;
        private double darkMatter;
        private double collecteDarkMatter;
        /// <summary>
        /// Values here are running totals built up by AddItems, not the last value set.
        /// </summary>
        private Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();
        /// <summary>
        /// PremiumPurchaseData is a class, so AddPremiumPurchase can update count and time on the
        /// stored instance in place.
        /// </summary>
        private Dictionary<string, PremiumPurchaseData> premiumPurchases = new Dictionary<string, PremiumPurchaseData>();

        public MigrateWalletTransaction() {
        }

        public MigrateWalletTransaction(double _credits, double _crystals, double _darkMatter, double _collectedDarkMatter) {
            this.credits = _credits;
            this.crystals = _crystals;
            this.darkMatter = _darkMatter;
            this.collecteDarkMatter = _collectedDarkMatter;
        }

        /// <summary>
        /// Unlike the Set methods of the other migrations, this one adds to an existing count. For
        /// example, AddItems(t, 2) then AddItems(t, 3) leaves 5.
        /// </summary>
        public void AddItems(WalletManager.ConsumableItemType _type, int _amount) {
            if (this.items.ContainsKey(_type)) {
                this.items[_type] += _amount;
            } else {
                this.items.Add(_type, _amount);
            }
        }

        /// <summary>
        /// Counts for the same id are summed, while the time is replaced by the one from the latest
        /// call, whether or not that time is later. For example, calls with counts 1 and 2 leave
        /// count 3 and the second call's time.
        /// </summary>
        public void AddPremiumPurchase(string _id, int _count, DateTime _time) {
            if (premiumPurchases.ContainsKey(_id)) {
                premiumPurchases[_id].count += _count;
                premiumPurchases[_id].time = _time;
            } else {
                PremiumPurchaseData data = new PremiumPurchaseData();
                data.count = _count;
                data.time = _time;
                premiumPurchases.Add(_id, data);
            }
        }

        public override int DBIncrement {
            get { return 1; }
        }

        /// <summary>
        /// The layout is the base fields, four doubles in a fixed order, the item count with (int
        /// type, amount) pairs, then the purchase count with (id, count, time) triples. Deserialize
        /// reads the same sequence with matching types.
        /// </summary>
        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);
            
            _stream.Write(this.credits);
            _stream.Write(this.crystals);
            _stream.Write(this.darkMatter);
            _stream.Write(this.collecteDarkMatter);

            _stream.Write(this.items.Count);
            foreach (KeyValuePair<WalletManager.ConsumableItemType,int> entry in this.items) {
                _stream.Write((int)entry.Key);
                _stream.Write(entry.Value);
            }
            
            _stream.Write(this.premiumPurchases.Count);
            foreach (KeyValuePair<string,PremiumPurchaseData> entry in this.premiumPurchases) {
                _stream.Write(entry.Key);
                _stream.Write(entry.Value.count);
                _stream.Write(entry.Value.time);
            }
        }

        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);
            
            this.credits = _stream.ReadDouble();
            this.crystals = _stream.ReadDouble();
            this.darkMatter = _stream.ReadDouble();
            this.collecteDarkMatter = _stream.ReadDouble();

            // Both lists are cleared before they are filled, so loading replaces any earlier
            // contents, and a repeated key in the stream makes Dictionary.Add throw.
            int itemCount = _stream.ReadInt();
            this.items.Clear();
            for (var i = 0; i < itemCount; i++) {
                WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)_stream.ReadInt();
                int amount = _stream.ReadInt();
                this.items.Add(type, amount);
            }
            
            int premiumPurchaseCount = _stream.ReadInt();
            this.premiumPurchases.Clear();
            for (var i = 0; i < premiumPurchaseCount; i++) {
                string key = _stream.ReadString();
                
                PremiumPurchaseData data = new PremiumPurchaseData();
                data.count = _stream.ReadInt();
                data.time = _stream.ReadDateTime();
                
                this.premiumPurchases.Add(key, data);
            }
        }

        /// <summary>
        /// JsonUtility cannot serialize dictionaries, so items and purchases become lists of these
        /// small objects. it is the item type as an int, and co is its count.
        /// </summary>
        [System.Serializable]
        public class jsonItem {
            public int it;
            public int co;
        }
        
        [System.Serializable]
        public class jsonPurchase {
            public string id;
            public int co;
            public int ts;
        }
        
        [System.Serializable]
        public class json : TransactionV1Json {
            public double cr;
            public double cy;
            public double dm;
            public double cdm;

            public List<jsonItem> it = new List<jsonItem>();
            public List<jsonPurchase> pu = new List<jsonPurchase>();
            
            public json(TransactionV1 _transaction) : base(_transaction) {
            }
        }

        public override string ToJson() {
            json js = new json(this);

            js.cr = credits;
            js.cy = crystals;
            js.dm = darkMatter;
            js.cdm = collecteDarkMatter;
            
            foreach (KeyValuePair<WalletManager.ConsumableItemType,int> entry in items) {
                jsonItem i = new jsonItem();
                i.it = (int) entry.Key;
                i.co = entry.Value;
                js.it.Add(i);
            }

            foreach (KeyValuePair<string,PremiumPurchaseData> entry in premiumPurchases) {
                jsonPurchase p = new jsonPurchase();
                p.id = entry.Key;
                p.co = entry.Value.count;
                // The int cast drops fractional seconds, so the purchase time survives a JSON
                // round trip only to the second. The binary form writes the DateTime itself.
                p.ts = (int)entry.Value.time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                js.pu.Add(p);
            }

            return JsonUtility.ToJson(js);
        }

        /// <summary>
        /// Like the other migrations, this one calls fromJson(js), so the base transaction
        /// fields are restored from JSON here.
        /// </summary>
        public override void fromJson(string _json) {
            json js = JsonUtility.FromJson<json>(_json);
            fromJson(js);

            credits = js.cr;
            crystals = js.cy;
            darkMatter = js.dm;
            collecteDarkMatter = js.cdm;
            
            // Both collections are cleared and rebuilt from the lists, so duplicate ids in the
            // JSON make Dictionary.Add throw.
            this.items.Clear();
            for (var index = 0; index < js.it.Count; index++) {
                WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)js.it[index].it;
                int amount = js.it[index].co;
                this.items.Add(type, amount);
            }
            
            premiumPurchases.Clear();
            for (var index = 0; index < js.pu.Count; index++) {
                string key = js.pu[index].id;

                PremiumPurchaseData data = new PremiumPurchaseData();
                data.count = js.pu[index].co;
                // This is the inverse of the conversion in ToJson. A ts of 3600 gives a time one
                // hour after the epoch, with an unspecified DateTimeKind.
                data.time = new DateTime(1970, 1, 1).AddSeconds(js.pu[index].ts);
                
                this.premiumPurchases.Add(key, data);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }

        public override void Merge(TransactionV1 _other) {
        }

        public override bool CheckPreConditions(TransactionDB _db) {
            return !_db.Statistics.migration.IsMigrated("CUR");
        }

        /// <summary>
        /// Currencies are assigned, not added, so any amounts already in the inventory are
        /// replaced. _reApply is not read.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reApply) {
            _db.Inventory.Currencies.Credits = this.credits;
            _db.Inventory.Currencies.Crystals = this.crystals;
            _db.Inventory.Currencies.DarkMatter = this.darkMatter;
            _db.Inventory.Currencies.CollectedDarkMatter = this.collecteDarkMatter;

            foreach (KeyValuePair<WalletManager.ConsumableItemType,int> entry in this.items) {
                // SetItemCount receives the total that AddItems built up for each type.
                _db.Inventory.Consumables.SetItemCount(entry.Key, entry.Value);
            }
            
            foreach (KeyValuePair<string,PremiumPurchaseData> entry in premiumPurchases) {
                // One AddPremiumPackage call is made per counted purchase, each with the same
                // stored time and id and the label "<LEGACY>". A count of 3 makes three calls, and
                // a count of 0 or less makes none.
                for (int i = 0; i < entry.Value.count; i++) {
                    _db.Statistics.shop.AddPremiumPackage(entry.Value.time, entry.Key, "<LEGACY>");
                }
            }
            
            // The flag is set only after every currency, item and purchase has been written.
            _db.Statistics.migration.SetMigrated("CUR");
        }

        
        public override void Draw() {
        }

        /// <summary>
        /// Holds one purchase id's summed count and the time from the most recent
        /// AddPremiumPurchase call. Instances are mutated in place through the dictionary.
        /// </summary>
        public class PremiumPurchaseData {

            public int count;
            public DateTime time;

        }
    }
}
