/*
 * Records a cheat that sets consumable item counts in the wallet, keeping one target amount per
 * item type. Callers fill the map through SetItem, and Merge can fold several such records into
 * one. In a merge, later values win per type, and dbInc counts how many records the result stands
 * for. The binary form writes the entry count, then each type as an int with its amount, then
 * dbInc; the JSON form carries a list of jsonData entries plus dbi. CheckPreConditions always
 * returns false and Apply has no body.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
    using UnityEngine;

    namespace aldetor.transaction {

        /// <summary>
        /// This transaction records setting consumable items to the given value.
        /// </summary>
        public class CHEAT_SetItemsTransaction : TransactionV1 {
            /// <summary>
            /// One target amount per type; setting a type again replaces its amount instead of
            /// adding to it.
            /// </summary>
            Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();
            /// <summary>
            /// Counts the records this one stands for: 1 on creation, raised by Merge, and reported
            /// through DBIncrement; it is a byte, so CanBeMerged keeps it below 255.
            /// </summary>
            byte dbInc = 1;
            bool withEvent;

            /// <summary>
            /// This function is called when the object is loaded from a file.
            /// </summary>
            public CHEAT_SetItemsTransaction() {
            }

            public CHEAT_SetItemsTransaction(bool _withEvent = false) {
                withEvent = _withEvent;
            }

            /// <summary>
            /// Inventory item change.
            /// </summary>
            /// <param name="_type">Consumable item type.</param>
            /// <param name="_amount">New amount.</param>
            public void SetItem(WalletManager.ConsumableItemType _type, int _amount) {
                // Example: SetItem(Scrap, 5) followed by SetItem(Scrap, 8) leaves a single entry,
                // Scrap = 8.
                if(items.ContainsKey(_type)) {
                    items[_type] = _amount;
                } else {
                    items.Add(_type, _amount);
                }
            }

            public  override int DBIncrement {
                get {
                    return dbInc;
                }
            }

            public override void Serialize(DataStream _stream) {
                base.Serialize(_stream);

                _stream.Write(items.Count);

                foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in items) {
                    // The enum is written as its int value and cast back in Deserialize, so
                    // renumbering the enum changes what stored records mean.
                    _stream.Write((int)pair.Key);
                    _stream.Write(pair.Value);
                }

                _stream.Write(dbInc);
            }

            public override void Deserialize(DataStream _stream) {
                base.Deserialize(_stream);

                int itemCount = _stream.ReadInt();

                // Clearing first makes a reused object take only the stored entries; Add would
                // also throw on a type that is already present.
                items.Clear();

                for(int i = 0; i < itemCount; i++) {
                    WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)_stream.ReadInt();
                    int value = _stream.ReadInt();
                    items.Add(type, value);
                }

                dbInc = _stream.ReadByte();
            }

            public override string ToJson() {
                json data = new json(this);
                foreach (KeyValuePair<WalletManager.ConsumableItemType, int> pair in items) {
                    jsonData d = new jsonData();
                    d.it = (int) pair.Key;
                    d.co = pair.Value;
                    data.it.Add(d);
                }


                data.dbi = dbInc;
                return JsonUtility.ToJson(data);
            }

            public override void fromJson(string _json) {
                json data = JsonUtility.FromJson<json>(_json);
                fromJson(data);

                items.Clear();
                for(int i = 0; i < data.it.Count; i++) {
                    WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)data.it[i].it;
                    int count = data.it[i].co;
                    items.Add(type, count);
                }

                dbInc = data.dbi;
            }

            public override bool CanBeMerged(TransactionV1 _other) {
                CHEAT_SetItemsTransaction other = _other as CHEAT_SetItemsTransaction;

                if(other == null) {
                    return false;
                }

                // The sum is computed as an int, and requiring it below 255 keeps the byte
                // addition in Merge from wrapping. Example: 200 and 54 give 254 and may merge; 200
                // and 55 give 255 and are refused.
                return dbInc + other.dbInc < 255;
            }

            public override void Merge(TransactionV1 _other) {
                CHEAT_SetItemsTransaction other = _other as CHEAT_SetItemsTransaction;

                if(other != null) {
                    // The other record's amounts overwrite ours wherever both set the same type;
                    // types only it sets are added.
                    foreach(KeyValuePair<WalletManager.ConsumableItemType, int> pair in other.items) {
                        if(items.ContainsKey(pair.Key)) {
                            items[pair.Key] = pair.Value;
                        } else {
                            items.Add(pair.Key, pair.Value);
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

            [System.Serializable]
            public class jsonData {
                public int it;
                public int co;
                public jsonData() {}
            }
            [System.Serializable]
            public class json : TransactionV1Json {
                public byte dbi;
                public List<jsonData> it = new List<jsonData>();

                public json(TransactionV1 _transaction) : base(_transaction) {
                }
            }
        }
    }
