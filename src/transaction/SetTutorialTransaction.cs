using System;

using aldetor.transaction;

namespace aldetor.transaction {
	/// <summary>
	/// Sets one tutorial key to a value that may be a bool, an int or a DateTime.
	/// </summary>
	public class SetTutorialTransaction : TransactionV1 {
        private string key;
        private object val;

		public SetTutorialTransaction() : base() { }

        public SetTutorialTransaction(string _key, object _val) {
            key = _key;
            val = _val;
        }

		/// <summary>
		/// Returns the amount of operations that this transaction adds to the DB
		/// </summary>
		public override int DBIncrement {
			get {
				return 1;
			}
		}

        /// <summary>
        /// For serializing and desirializing the transaction
        /// </summary>
        public override void Serialize(DataStream _stream) {
			base.Serialize(_stream);
            _stream.Write(key);
            _stream.WriteGenericObject(val);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
            key = _stream.ReadString();
            val = _stream.ReadGenericObject();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		[Serializable]
		public class json : TransactionV1Json {
			/// <summary>
			/// Type code for the value: 1 bool in vb, 2 int in vi, 3 DateTime as Unix seconds in
			/// vi.
			/// </summary>
			public int c;
			public string key;
            public bool vb;
            public int vi;
            public json(TransactionV1 _transaction) : base(_transaction) { }
		}
		public override string ToJson() {
            // val must not be null here, since GetType is called on it.
            Type type = val.GetType();
			json data = new json(this);
            data.key = key;
            if (type == typeof(bool)) {
                data.c = 1;
                data.vb = (bool)val;
            } else if (type == typeof(int)) {
                data.c = 2;
                data.vi = (int)val;
            } else if (type == typeof(DateTime)) {
                data.c = 3;
                // A DateTime is cut to whole seconds since 1970 to fit an int; for example
                // 1970-01-02 00:00:00 becomes 86400.
                int sec = (int)((DateTime)val).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                data.vi = sec;
            }
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
            key = data.key;
            // Any other code leaves val as it was, so a value of a type ToJson does not handle
            // does not come back from JSON.
            if (data.c == 1) {
                val = data.vb;
            } else if (data.c == 2) {
                val = data.vi;
            } else if (data.c == 3) {
                val = new DateTime(1970, 1, 1).AddSeconds(data.vi);
            }
		}

		/// <summary>
		/// Merge another transaction into this one
		/// </summary>
		public override bool CanBeMerged(TransactionV1 _other) {
            return false;
		}

		public override void Merge(TransactionV1 _other) { }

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
            _db.TutorialData.SetTutorialKey(key, val);
		}

		/// Debug info
		public override void Draw() { }
	}
}
