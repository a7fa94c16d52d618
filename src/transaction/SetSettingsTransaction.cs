/*
 * Collects setting key/value pairs and writes them into the inventory settings of TransactionDB
 * when applied. Set replaces any earlier value for a key, and Merge folds a later batch in the
 * same way while summing dbInc, which DBIncrement reports. The map goes through the binary stream
 * or JSON with its count first and dbInc last.
 */
using System;
using System.Collections.Generic;


namespace aldetor.transaction {
	public class SetSettingsTransaction : TransactionV1 {
		private Dictionary<string, System.Object> settings = new Dictionary<string, object>();
		/// <summary>
		/// Number of operations this batch stands for: 1 for a fresh transaction, summed by Merge.
		/// </summary>
		private byte dbInc = 1;

		public SetSettingsTransaction() : base() { }

		/// <summary>
		/// Counts distinct keys, not Set calls: setting the same key twice leaves it at 1.
		/// </summary>
		public int Changes {
			get {
				return settings.Count;
			}
		}

		public void Set(string _key, object _val) {
			if (settings.ContainsKey(_key)) {
				settings[_key] = _val;
			} else {
				settings.Add(_key, _val);
			}
		}

		/// <summary>
		/// Returns the amount of operations that this transaction adds to the DB
		/// </summary>
		public override int DBIncrement {
			get {
				return dbInc;
			}
		}

		/// <summary>
		/// For serializing and desirializing the transaction
		/// </summary>
		public override void Serialize(DataStream _stream) {
			base.Serialize(_stream);
			_stream.Write(settings.Count);
			foreach (KeyValuePair<string, System.Object> pair in settings) {
				_stream.Write(pair.Key);
				_stream.WriteGenericObject(pair.Value);
			}
			_stream.Write(dbInc);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			int count = _stream.ReadInt();
			settings.Clear();
			for (int i = 0; i < count; ++i) {
				// C# evaluates arguments left to right, so each key is read before its value,
				// matching the order Serialize wrote them.
				settings.Add(_stream.ReadString(), _stream.ReadGenericObject());
			}
			dbInc = _stream.ReadByte();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>
		[Serializable]
		public class jsonData {
			public string k;
			public GenericObjectJson v = new GenericObjectJson();
		}
		[Serializable]
		public class json : TransactionV1Json {
			public byte dbi;
			public List<jsonData> se = new List<jsonData>();
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}
		public override string ToJson() {
			json data = new json(this);
			data.dbi = dbInc;
			foreach (KeyValuePair<string, System.Object> kvp in settings) {
				jsonData jd = new jsonData();
				jd.k = kvp.Key;
				// Each value travels in a GenericObjectJson holder, because JsonUtility cannot
				// write the map itself.
				jd.v.Value = kvp.Value;
				data.se.Add(jd);
			}
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
			dbInc = data.dbi;
			settings.Clear();
			foreach (jsonData jd in data.se) {
				settings.Add(jd.k, jd.v.Value);
			}
		}

		/// <summary>
		/// Merge another transaction into this one
		/// </summary>
		public override bool CanBeMerged(TransactionV1 _other) {
			SetSettingsTransaction other = _other as SetSettingsTransaction;
			if (other == null) { return false; }
			// The sum must be strictly below 255: 200 + 54 is accepted and 200 + 55 is refused, so
			// the byte sum in Merge stays in range.
			return (dbInc + other.dbInc) < byte.MaxValue;
		}

		public override void Merge(TransactionV1 _other) {
			SetSettingsTransaction other = _other as SetSettingsTransaction;
			if (other != null) {
				// Keys in the other batch override ours and keys only we hold are kept, so the
				// merged batch applies the latest value per key.
				foreach (KeyValuePair<string, System.Object> kvp in other.settings) {
					if (settings.ContainsKey(kvp.Key)) {
						settings[kvp.Key] = kvp.Value;
					} else {
						settings.Add(kvp.Key, kvp.Value);
					}
				}
				dbInc += other.dbInc;
			}
		}

		/// <summary>
		/// Validate whether this transaction can be run on the current session
		/// </summary>
		public override bool CheckPreConditions(TransactionDB _db) {
			return true;
		}

		/// <summary>
		/// Apply all aspects of this transaction to the DB
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reApply) {
			foreach (KeyValuePair<string, System.Object> kvp in settings) {
				_db.Inventory.settings.Set(kvp.Key, kvp.Value);
			}
		}
	}
}
