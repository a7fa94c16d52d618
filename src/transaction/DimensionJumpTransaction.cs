/*
 * Moves the player to the next dimension. Apply converts the collected dark matter into spendable
 * dark matter at a stored factor and grants the collected items. It also zeroes credits, sets the
 * four ship upgrades back to level 1, sets the sector to 1 and increments the dimension. The
 * constructor captures a snapshot of dimension, sector, collected dark matter and factor, and
 * AddItems adds the items. Serialize/Deserialize and ToJson/fromJson persist the same fields in
 * matching order. CheckPreConditions passes only while the database still matches the captured
 * dimension and collected dark matter.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using static aldetor.WalletManager;

using aldetor.transaction.db;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.transaction {
    public class DimensionJumpTransaction : TransactionV1 {

        public DimensionJumpTransaction():base() {}

        /// <summary>
        /// _darkMatter is the collected dark matter at creation; CheckPreConditions compares it
        /// exactly with the database value, so it must be read from the same source.
        /// </summary>
        public DimensionJumpTransaction(int _dimension, int _currentSector, double _darkMatter, double _factor)
            : base() {

            dimension = _dimension;
            sector = _currentSector;
            darkMatter = _darkMatter;
            factor = _factor;
        }

        /// <summary>
        /// Amounts for a repeated type are summed into one entry.
        /// </summary>
        public void AddItems(ConsumableItemType _type, int _amount) {

            if (items.ContainsKey(_type)) {

                items[_type] += _amount;
            }
            else {
                items.Add(_type, _amount);
            }
        }

        #region implemented abstract members of Transaction

        public override int DBIncrement {
            get { return 1;}
        }

        /// <summary>
        /// Field order here must match Deserialize exactly: dimension, sector, dark matter, factor,
        /// then the item count and its (type, amount) pairs.
        /// </summary>
        public override void Serialize(DataStream _stream) {

            base.Serialize(_stream);

            _stream.Write(dimension);
            _stream.Write(sector);
            _stream.Write(darkMatter);
            _stream.Write(factor);

            _stream.Write(items.Count);

            foreach (KeyValuePair<ConsumableItemType, int> _p in items) {

                _stream.Write((int)_p.Key);
                _stream.Write(_p.Value);
            }
        }

        public override void Deserialize(DataStream _stream) {

            base.Deserialize(_stream);

            dimension = _stream.ReadInt();
            sector = _stream.ReadInt();
            darkMatter = _stream.ReadDouble();
            factor = _stream.ReadDouble();

            int _count = _stream.ReadInt();
            // Clearing first lets deserialization replace the items instead of throwing on a key
            // already present.
            items.Clear();

            for (int i = 0; i < _count; ++i) {

                ConsumableItemType _type = (ConsumableItemType)_stream.ReadInt();
                int _amount = _stream.ReadInt();

                items.Add(_type, _amount);
            }
        }

        public override string ToJson() {

            json _json = new json(this);

            _json.di = dimension;
            _json.se = sector;
            _json.dm = darkMatter;
            _json.fa = factor;

            foreach (KeyValuePair<ConsumableItemType, int> _p in items) {

                jsonData _data = new jsonData();
                _data.it = (int)_p.Key;
                _data.co = _p.Value;

                _json.it.Add(_data);
            }

            return JsonUtility.ToJson( _json);
        }

        public override void fromJson(string _json) {

            json _data = JsonUtility.FromJson<json>(_json);

            fromJson(_data);

            dimension = _data.di;
            sector = _data.se;
            darkMatter = _data.dm;
            factor = _data.fa;

            items.Clear();

            for (int i = 0; i < _data.it.Count; ++i) {

                ConsumableItemType _type = (ConsumableItemType)_data.it[i].it;
                int _amount = _data.it[i].co;

                items.Add(_type, _amount);
            }
        }

        public override bool CanBeMerged(TransactionV1 _other) {

            return false; // other colonization not possible ...
        }

        public override void Merge(TransactionV1 _other) {

            // no merge allowed ...
        }

        /// <summary>
        /// Both checks use exact equality, the second on doubles. After Apply the dimension has
        /// moved on and collected dark matter is 0, so the same transaction no longer passes. For
        /// example, a capture of dimension 3 fails once the dimension is 4.
        /// </summary>
        public override bool CheckPreConditions(TransactionDB _db) {

            return (
                _db.Statistics.progress.Dimension == dimension &&               // same dimension ...
                _db.Inventory.Currencies.CollectedDarkMatter == darkMatter);    // colonized darkmatter not changed ...

        }

        public override void Apply(TransactionDB _db, bool _reApply) {


            //**************************************** reset balance ****************************************

            _db.Inventory.Currencies.Credits = 0;
            // Credits are zeroed first. Then the collected amount is scaled by the stored factor,
            // e.g. 1200 collected at factor 0.5 adds 600 to DarkMatter.
            double exchangedDarkMatter = darkMatter * factor;

            _db.Inventory.Currencies.DarkMatter += exchangedDarkMatter;
            // Resetting the collected amount also invalidates the snapshot checked by
            // CheckPreConditions.
            _db.Inventory.Currencies.CollectedDarkMatter = 0;

            _db.Statistics.currencies.Credits.MergeDimensionToAccumulated();
            

            //**************************************** collected items ****************************************

            foreach (KeyValuePair<ConsumableItemType, int> _p in items) {

                _db.Inventory.Consumables.AddItemToInventory(_p.Key, _p.Value);
                // Item tracking and the user property update below run only on the first
                // application, not on reapply.
                if (!_reApply)
                {
                    TrackingUtility.TrackItemGiven("Dimension_Jump", _p.Key, _p.Value);
                }
            }

            //**************************************** reset ship upgrades ****************************************

            _db.ShipData.upgrades.SetLevel(ShipPropertyType.MachineGun, 1);
            _db.ShipData.upgrades.SetLevel(ShipPropertyType.Missile, 1);
            _db.ShipData.upgrades.SetLevel(ShipPropertyType.Abilities, 1);
            _db.ShipData.upgrades.SetLevel(ShipPropertyType.Hull, 1);

            // With the dimension incremented, CheckPreConditions for this same transaction now
            // fails because the stored dimension no longer matches.
            _db.Statistics.progress.SetSector(1);
            _db.Statistics.progress.Dimension++;
            _db.Statistics.progress.KilledEnemiesInSector = 0;  // to match tutorial quest requirements ...

            // send new dimension to facebook ...

            if (!_reApply)
            {
                FacebookManager.Instance.UpdateUserProperties();
            }
        }

        public override void Draw() {}

        #endregion

        #region json types

        [Serializable]
        public class jsonData {

            public int it;
            public int co;
        }

        [Serializable]
        public class json : TransactionV1Json {

            public int di;
            public int se;
            public double dm;
            public double fa;

            public List<jsonData> it = new List<jsonData>();

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }

        #endregion

        #region members

        private int dimension;
        private int sector;
        private double darkMatter;
        private double factor;

        private Dictionary<ConsumableItemType, int> items = new Dictionary<ConsumableItemType, int>();

        #endregion
    }
}
