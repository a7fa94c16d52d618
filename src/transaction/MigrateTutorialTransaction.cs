/*
 * Moves tutorial progress values into TutorialData, keyed by string. The values are untyped
 * objects. The binary form stores them with WriteGenericObject. The JSON form tags each value with
 * a code and can carry only bool, int and DateTime. Apply writes each key through SetTutorialKey
 * and then sets the "TUT" migration flag, and CheckPreConditions rejects the transaction once that
 * flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction {
    public class MigrateTutorialTransaction : TransactionV1 {
        private Dictionary<string, object> tutorial = new Dictionary<string, object>();

        public MigrateTutorialTransaction() {
        }

        /// <summary>
        /// A repeated key replaces the earlier value.
        /// </summary>
        public void AddTutorialValue(string _key, object _val) {
            if (tutorial.ContainsKey(_key)) {
                tutorial[_key] = _val;
            } else {
                tutorial.Add(_key, _val);
            }
        }

        public override int DBIncrement {
            get { return 1; }
        }

        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);
            _stream.Write(tutorial.Count);
            foreach (KeyValuePair<string,object> entry in tutorial) {
                _stream.Write(entry.Key);
                _stream.WriteGenericObject(entry.Value);
            }
        }

        /// <summary>
        /// The count comes first and the tutorial is cleared before the entries are added. The key
        /// is read before the value to match the order Serialize writes them.
        /// </summary>
        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);
            
            int count = _stream.ReadInt();
            tutorial.Clear();
            
            for (var i = 0; i < count; i++) {
                string key = _stream.ReadString();
                object obj = _stream.ReadGenericObject();
                tutorial.Add(key, obj);
            }
        }

        /// <summary>
        /// One tutorial entry in JSON form. c says which field holds the value: 1 means vb, 2 means
        /// vi, and 3 means vi as whole seconds since the Unix epoch.
        /// </summary>
        [System.Serializable]
        public class jsonTut {
            public int c;
            public string key;
            public bool vb;
            public int vi;
        }
        
        [System.Serializable]
        public class json : TransactionV1Json {
            public List<jsonTut> da = new List<jsonTut>();
            public json(TransactionV1 _transaction) : base(_transaction) {
            }
        }

        public override string ToJson() {
            json js = new json(this);

            foreach (KeyValuePair<string,object> entry in tutorial) {
                // GetType needs a non-null value, so every value reaching ToJson must be non-null.
                Type type = entry.Value.GetType();
                jsonTut jt = new jsonTut();
                jt.key = entry.Key;

                if (type == typeof(bool)) {
                    jt.c = 1;
                    jt.vb = (bool) entry.Value;
                } else if (type == typeof(int)) {
                    jt.c = 2;
                    jt.vi = (int) entry.Value;
                } else if (type == typeof(DateTime)) {
                    jt.c = 3;
                    // Fractional seconds are cut off by the int cast. For example, a time 90.7
                    // seconds after the epoch stores vi = 90, and fromJson rebuilds it as exactly
                    // 90 seconds after the epoch, with an unspecified DateTimeKind.
                    int s = (int)((DateTime)entry.Value).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    jt.vi = s;
                }
                
                // A value of any other type is still added, with c left at 0, and fromJson later
                // skips it because val stays null.
                js.da.Add(jt);

            }

            return JsonUtility.ToJson(js);;
        }

        public override void fromJson(string _json) {
            json js = JsonUtility.FromJson<json>(_json);
            fromJson(js);

            tutorial.Clear();

            for (int index = 0; index < js.da.Count; index++) {
                jsonTut jt = js.da[index];
                
                string key = jt.key;
                object val = null;

                if (jt.c == 1) {
                    val = jt.vb;
                } else if (jt.c == 2) {
                    val = jt.vi;
                } else if (jt.c == 3) {
                    val = new DateTime(1970, 1, 1).AddSeconds(jt.vi);
                }

                // Only entries with c of 1, 2 or 3 produce a value. Other codes are dropped, so
                // unsupported types do not survive a JSON round trip.
                if (val != null) {
                    tutorial.Add(key, val);
                }
            }

        }

        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }

        public override void Merge(TransactionV1 _other) {
        }

        public override bool CheckPreConditions(TransactionDB _db) {
            return !_db.Statistics.migration.IsMigrated("TUT");
        }

        /// <summary>
        /// Every entry goes through SetTutorialKey before the "TUT" flag is set. _reApply is not
        /// read.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reApply) {
            foreach (KeyValuePair<string,object> entry in tutorial) {
                _db.TutorialData.SetTutorialKey(entry.Key, entry.Value);
            }
            
            _db.Statistics.migration.SetMigrated("TUT");
        }
    }
}
