/*
 * Records the end of a sector together with its rewards, and applies them to the TransactionDB.
 * Callers build it with the setters, which store credits, dark matter, scrap and the boss flag,
 * sum ship parts per id and set a tech id per slot. Serialize and Deserialize move these fields in
 * one fixed order, and ToJson and fromJson map them onto short JSON names. CheckPreConditions
 * always returns true. Apply adds the currencies, fragments and scrap to inventory and statistics,
 * assigns the techs, advances the sector counter and resets the sector kill count.
 */
using System;
using System.Collections.Generic;
using aldetor.transaction;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction completes the current sector.
        /// </summary>
        public class CompleteSectorTransaction : TransactionV1 {
            double credits;
            double darkMatter;
            int scrap;
            bool hasBoss;

            /// <summary>
            /// Ship part amounts per part id, summed across AddShipPart calls.
            /// </summary>
            Dictionary<string, int> shipParts = new Dictionary<string, int>();
            /// <summary>
            /// Tech id per slot number, one id per slot.
            /// </summary>
            Dictionary<int, string> assignedTech = new Dictionary<int, string>();

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CompleteSectorTransaction() {
            }

            public void SetBoss(bool _hasBoss) {
                hasBoss = _hasBoss;
            }

            public void SetCredits(double _credits) {
                credits = _credits;
            }

            public void SetCollectedDarkMatter(double _darkMatter) {
                darkMatter = _darkMatter;
            }

            /// <summary>
            /// Amounts accumulate: AddShipPart(x, 3) followed by AddShipPart(x, 2) stores x = 5.
            /// </summary>
            public void AddShipPart(string _id, int _amount) {
                if(shipParts.ContainsKey(_id)) {
                    shipParts[_id] += _amount;
                } else {
                    shipParts.Add(_id, _amount);
                }
            }

            /// <summary>
            /// Unlike ship parts, a slot keeps only the last id assigned to it.
            /// </summary>
            public void AssignTech(int _slot, string _id) {
                if(assignedTech.ContainsKey(_slot)) {
                    assignedTech[_slot] = _id;
                } else {
                    assignedTech.Add(_slot, _id);
                }
            }

            public void SetScrap(int _scrap) {
                scrap = _scrap;
            }

            public  override int DBIncrement {
                get {
                    return 1;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                // The stream order is credits, dark matter, ship parts, scrap, assigned techs,
                // then the boss flag; Deserialize reads in the same order, so any new field must
                // go into both methods at the same place.
                _stream.Write(credits);
                _stream.Write(darkMatter);

                _stream.Write(shipParts.Count);
                foreach(KeyValuePair<string, int> pair in shipParts) {
                    _stream.Write(pair.Key);
                    _stream.Write(pair.Value);
                }

                _stream.Write(scrap);

                _stream.Write(assignedTech.Count);
                foreach(KeyValuePair<int, string> pair in assignedTech) {
                    _stream.Write(pair.Key);
                    _stream.Write(pair.Value);
                }

                _stream.Write(hasBoss);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                credits = _stream.ReadDouble();
                darkMatter = _stream.ReadDouble();

                int parts = _stream.ReadInt();
                shipParts.Clear();
                for(int i = 0; i < parts; i++) {
                    string key = _stream.ReadString();
                    int value = _stream.ReadInt();

                    shipParts.Add(key, value);
                }

                scrap = _stream.ReadInt();

                int techs = _stream.ReadInt();
                assignedTech.Clear();
                for(int i = 0; i < techs; i++) {
                    // C# evaluates arguments left to right, so the slot int is read before the
                    // tech id string, matching the order Serialize wrote them in.
                    assignedTech.Add(_stream.ReadInt(), _stream.ReadString());
                }

                hasBoss = _stream.ReadBool();
            }

            [Serializable]
            public class ShipPartEntry {
                public string p;
                public int c;
            }

            public override string ToJson() {
                json data = new json(this);
                data.cr = credits;
                data.dm = darkMatter;

                foreach (KeyValuePair<string, int> pair in shipParts) {
                    ShipPartEntry entry = new ShipPartEntry();
                    entry.p = pair.Key;
                    entry.c = pair.Value;
                    data.sp.Add(entry);
                }

                data.sc = scrap;

                foreach (KeyValuePair<int, string> pair in assignedTech) {
                    // jsonIntString pairs the slot with the tech id, which fromJson reads back as
                    // k and v.
                    data.te.Add(new jsonIntString(pair.Key, pair.Value));
                }

                data.bo = hasBoss;
            return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);
                credits = data.cr;
                darkMatter = data.dm;
                scrap = data.sc;

                shipParts.Clear();
                for (int jj = 0; jj < data.sp.Count; jj++) {
                    shipParts.Add(data.sp[jj].p, data.sp[jj].c);
                }

                assignedTech.Clear();
                foreach (jsonIntString pair in data.te) {
                    assignedTech.Add(pair.k, pair.v);
                }

                hasBoss = data.bo;
            }

            public override bool CanBeMerged(TransactionV1 _other) {
                return false;
            }

            public override void Merge(TransactionV1 _other) {
                
            }

            public override bool CheckPreConditions(TransactionDB _db) {
                return true;
            }

            public override void Apply(TransactionDB _db, bool _reApply) {
                _db.Inventory.Currencies.Credits += credits;
                // The credits are also recorded as this sector's statistics value before
                // MergeSectorToDimension is called, so that call sees this sector's credits.
                _db.Statistics.currencies.Credits.AddSectorValue(credits);
                _db.Statistics.currencies.Credits.MergeSectorToDimension();

                _db.Inventory.Currencies.CollectedDarkMatter += darkMatter;

                foreach(KeyValuePair<string, int> pair in shipParts) {
                    _db.ShipData.fragments.Add(pair.Key, pair.Value);
                    // Each part's amount goes into the fragment store and into the ship fragment
                    // statistic, cast to ulong for that counter.
                    _db.Statistics.ship.Fragments += (ulong)pair.Value;
                }

                // Scrap is added only when positive, so a value of zero leaves inventory and
                // statistics untouched.
                if(scrap > 0) {
                    _db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.Scrap, scrap);
                    _db.Statistics.ship.Scrap += (ulong)scrap;
                }

                foreach(KeyValuePair<int, string> pair in assignedTech) {
                    _db.ShipData.techs.AssignTech(pair.Key, pair.Value);
                }

                // Moving to the next sector also resets the per-sector kill count to 0.
                _db.Statistics.progress.IncSector();
                _db.Statistics.progress.KilledEnemiesInSector = 0;

                // Only sectors marked with SetBoss(true) count toward boss kills.
                if(hasBoss) {
                    _db.Statistics.kills.boss++;
                }
            }

            public override void Draw() {

            }

            public class json : TransactionV1Json  {
                public double cr;
                public double dm;
                public int sc;
                public bool bo;

                public List<ShipPartEntry> sp = new List<ShipPartEntry>();

                public List<jsonIntString> te = new List<jsonIntString>();

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
