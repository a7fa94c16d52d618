/*
 * Records a cheat that sets ship upgrade levels per ShipPropertyType and fragment counts per
 * string id, with one value per key in each map. SetLevel and SetFragments fill the maps. Merge
 * folds in another record of the same kind, letting its values win per key and adding its dbInc,
 * so DBIncrement reports how many records the result covers. Serialize writes the upgrade count
 * and pairs, then the fragment count and pairs, then dbInc; Deserialize reads them back in that
 * exact order, and the JSON form mirrors this with the lists up and fr and the byte dbi.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction records setting ship upgrade levels and fragments.
        /// </summary>
        public class CHEAT_SetShipConfigTransaction : TransactionV1 {
            Dictionary<ShipPropertyType, int > upgrades = new Dictionary<ShipPropertyType, int>();
            Dictionary<string, int> fragments = new Dictionary<string, int>();
            /// <summary>
            /// Starts at 1 for a single record and grows with each merge; since it is a byte,
            /// CanBeMerged caps the sum below 255.
            /// </summary>
            byte dbInc = 1;
            bool withEvents;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CHEAT_SetShipConfigTransaction() {
            }

            public CHEAT_SetShipConfigTransaction(bool _withEvents = false) {
                withEvents = _withEvents;
            }

            /// <summary>
            /// Sets rather than adds: calling SetLevel twice for one property keeps only the second
            /// level.
            /// </summary>
            public void SetLevel(ShipPropertyType _type, int _level) {
                if(upgrades.ContainsKey(_type)) {
                    upgrades[_type] = _level;
                } else {
                    upgrades.Add(_type, _level);
                }
            }

            /// <summary>
            /// Fragments follow the same replace rule, keyed by the fragment id string.
            /// </summary>
            public void SetFragments(string _id, int _count) {
                if(fragments.ContainsKey(_id)) {
                    fragments[_id] = _count;
                } else {
                    fragments.Add(_id, _count);
                }
            }

            public  override int DBIncrement {
                get {
                    return dbInc;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                _stream.Write(upgrades.Count);

                foreach(KeyValuePair<ShipPropertyType, int> pair in upgrades) {
                    // Properties go out as their int values and come back by casting in
                    // Deserialize, so the enum numbering must stay stable for stored records.
                    _stream.Write((int)pair.Key);
                    _stream.Write(pair.Value);
                }

                // Each section writes its own count before its pairs, so Deserialize knows how
                // many pairs to read before moving on to the next section.
                _stream.Write(fragments.Count);

                foreach(KeyValuePair<string, int> pair in fragments) {
                    _stream.Write(pair.Key);
                    _stream.Write(pair.Value);
                }
                _stream.Write(dbInc);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                int upgradesCount = _stream.ReadInt();
                // Clearing before Add keeps a reused object from mixing old and new entries; Add
                // would throw on a key that is already present.
                upgrades.Clear();

                for(int i = 0; i < upgradesCount; i++) {
                    ShipPropertyType type = (ShipPropertyType)_stream.ReadInt();
                    int value = _stream.ReadInt();

                    upgrades.Add(type, value);
                }


                int fragmentsCount = _stream.ReadInt();
                fragments.Clear();

                for(int i = 0; i < fragmentsCount; i++) {
                    string target = _stream.ReadString();
                    int value = _stream.ReadInt();

                    fragments.Add(target, value);
                }

                dbInc = _stream.ReadByte();
            }

            public override string ToJson() {
                json data = new json(this);
                foreach (KeyValuePair<ShipPropertyType, int> pair in upgrades) {
                    data.up.Add(new jsonIntInt((int)pair.Key, pair.Value));
                }

                foreach (KeyValuePair<string, int> pair in fragments) {
                    data.fr.Add(new jsonStringInt(pair.Key, pair.Value));
                }


                data.dbi = dbInc;
            return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);

                upgrades.Clear();
                // Each up entry holds the property as an int in k and the level in v, the reverse
                // of what ToJson builds.
                foreach(jsonIntInt pair in data.up) {
                    upgrades.Add((ShipPropertyType)pair.k, pair.v);
                }

                fragments.Clear();
                foreach (jsonStringInt pair in data.fr) {
                    fragments.Add(pair.k, pair.v);
                }

                dbInc = data.dbi;
            }

            public override bool CanBeMerged(TransactionV1 _other) {
                CHEAT_SetShipConfigTransaction other = _other as CHEAT_SetShipConfigTransaction;

                if(other == null) {
                    return false;
                }

                // The int sum must stay below 255 so that the byte addition in Merge cannot wrap;
                // for example, 100 and 154 merge, but 100 and 155 do not.
                return dbInc + other.dbInc < 255;
            }

            public override void Merge(TransactionV1 _other) {
                CHEAT_SetShipConfigTransaction other = _other as CHEAT_SetShipConfigTransaction;

                if(other != null) {
                    foreach(KeyValuePair<ShipPropertyType, int> pair in other.upgrades) {
                        if(upgrades.ContainsKey(pair.Key)) {
                            upgrades[pair.Key] = pair.Value;
                        } else {
                            upgrades.Add(pair.Key, pair.Value);
                        }
                    }

                    // Fragment counts from the other record replace ours rather than adding to
                    // them, so merging a: 3 with a: 5 gives a: 5.
                    foreach(KeyValuePair<string, int> pair in other.fragments) {
                        if(fragments.ContainsKey(pair.Key)) {
                            fragments[pair.Key] = pair.Value;
                        } else {
                            fragments.Add(pair.Key, pair.Value);
                        }
                    }

                    dbInc += other.dbInc;
                }
            }

            public override bool CheckPreConditions(TransactionDB _db) {
                return false;
            }

            public override void Apply(TransactionDB _db, bool _reApply) {

            }

            [Serializable]
            public class json : TransactionV1Json {
                public byte dbi;
                public List<jsonIntInt> up = new List<jsonIntInt>();
                public List<jsonStringInt> fr = new List<jsonStringInt>();

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
