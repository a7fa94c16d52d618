using aldetor.transaction;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.transaction {
	/// <summary>
	/// Sets the player's name; merging keeps the newest name and adds up the operation counts.
	/// </summary>
	public class SetPlayerNameTransaction : TransactionV1 {
		private string playerName;
        /// <summary>
        /// Number of name changes this instance stands for; written to the stream and JSON so
        /// merged totals survive a reload.
        /// </summary>
        private byte dbInc = 1;

		public SetPlayerNameTransaction() : base() { }

		public SetPlayerNameTransaction(string _name) {
			playerName = _name;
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
			_stream.Write(playerName);
			_stream.Write(dbInc);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			playerName = _stream.ReadString();
            dbInc = _stream.ReadByte();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		public class json : TransactionV1Json {
			public string na;
            public byte dbi;
            public json(TransactionV1 _transaction) : base(_transaction) { }
		}
		public override string ToJson() {
			json data = new json(this);
			data.na = playerName;
            data.dbi = dbInc;
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
			playerName = data.na;
            dbInc = data.dbi;
        }

		/// <summary>
		/// Merge another transaction into this one
		/// </summary>
		public override bool CanBeMerged(TransactionV1 _other) {
            SetPlayerNameTransaction other = _other as SetPlayerNameTransaction;
            if (other == null) { return false; }
            // Strictly less than 255, so a combined sum of exactly 255 is also refused, unlike the
            // ship part merge.
            return (dbInc + other.dbInc) < byte.MaxValue;
        }

		public override void Merge(TransactionV1 _other) {
            SetPlayerNameTransaction other = _other as SetPlayerNameTransaction;
            if (other != null) {
                // The name merged in afterwards replaces this one; only the final name is applied.
                playerName = other.playerName;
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
			_db.Statistics.meta.Name = playerName;
        }

		/// Debug info
		public override void Draw() { }
	}
}
