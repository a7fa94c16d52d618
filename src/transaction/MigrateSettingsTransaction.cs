/*
 * Moves a set of key/value settings into the inventory in one step. Set collects the values, and
 * the collection is kept either as a count-prefixed binary list or as a JSON list of key/value
 * objects. Apply writes every entry into the inventory settings and then sets the "SET" migration
 * flag. CheckPreConditions checks that same flag, so the transaction is accepted only while the
 * flag is unset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction {
    public class MigrateSettingsTransaction : TransactionV1 {
        private Dictionary<string, object> settings = new Dictionary<string, object>();
        
        public MigrateSettingsTransaction() {
            
        }
        
        /// <summary>
        /// A repeated key overwrites the earlier value, so the last call for a key wins.
        /// </summary>
        public void Set(string _key, object _val) {
            if (settings.ContainsKey(_key)) {
                settings[_key] = _val;
            } else {
                settings.Add(_key, _val);
            }
        }

        public override int DBIncrement {
            get { return 1; }
        }

        /// <summary>
        /// The count is written before the pairs so that Deserialize knows how many key/value reads
        /// follow. Each value goes through WriteGenericObject because the dictionary holds untyped
        /// objects.
        /// </summary>
        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);
            _stream.Write(settings.Count);
            foreach (KeyValuePair<string,object> entry in settings) {
                _stream.Write(entry.Key);
                _stream.WriteGenericObject(entry.Value);
            }
        }

        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);
            
            int count = _stream.ReadInt();
            // Clearing first makes the loaded contents replace anything already set.
            // Dictionary.Add throws if the stream holds the same key twice.
            settings.Clear();
            
            for (var i = 0; i < count; i++) {
                settings.Add(_stream.ReadString(), _stream.ReadGenericObject());
            }
        }

        /// <summary>
        /// JsonUtility cannot serialize a Dictionary, so each entry becomes one of these objects in
        /// the se list. GenericObjectJson carries the untyped value.
        /// </summary>
        [System.Serializable]
        public class jsonData {
            public string k;
            public GenericObjectJson v = new GenericObjectJson();
        }
        
        [System.Serializable]
        public class json : TransactionV1Json {
            public List<jsonData> se = new List<jsonData>();
            public json(TransactionV1 _transaction) : base(_transaction) {
            }
        }

        public override string ToJson() {
            json js = new json(this);

            foreach (KeyValuePair<string,object> entry in settings) {
                jsonData dt = new jsonData();
                dt.k = entry.Key;
                dt.v.Value = entry.Value;
                js.se.Add(dt);
            }
            
            return JsonUtility.ToJson(js);
        }

        public override void fromJson(string _json) {
            json js = JsonUtility.FromJson<json>(_json);
            fromJson(js);

            settings.Clear();

            foreach (jsonData jsonData in js.se) {
                settings.Add(jsonData.k, jsonData.v.Value);
            }
            
        }

        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }

        public override void Merge(TransactionV1 _other) {
        }

        public override bool CheckPreConditions(TransactionDB _db) {
            return !_db.Statistics.migration.IsMigrated("SET");
        }

        /// <summary>
        /// The settings are written before the flag is set. With an empty dictionary, Apply still
        /// marks "SET" as migrated.
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reApply) {
            foreach (KeyValuePair<string,object> entry in settings) {
                _db.Inventory.settings.Set(entry.Key, entry.Value);
            }
            
            _db.Statistics.migration.SetMigrated("SET");
        }
    }
}
