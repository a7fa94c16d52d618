using System;

using aldetor.transaction;
using aldetor.tracking;
using aldetor.util;

namespace aldetor.transaction {
	/// <summary>
	/// Same as SuspendTransaction, but the last idle reward time is never moved back.
	/// </summary>
	public class SuspendTransaction_v2 : TransactionV1 {
		private DateTime timestamp;

		public SuspendTransaction_v2() : base() { }

		public SuspendTransaction_v2(DateTime _timestamp) {
			timestamp = _timestamp;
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
			_stream.Write(timestamp);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			timestamp = _stream.ReadDateTime();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		[Serializable]
		public class json : TransactionV1Json {
			public int tis;
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}
		public override string ToJson() {
			json data = new json(this);
			// Stored as whole seconds since 1970, so the reloaded time may be up to a second
			// earlier than the binary one.
			data.tis = (int)timestamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
			timestamp = new DateTime(1970, 1, 1).AddSeconds(data.tis);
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
            // make sure to only update this if it is somehow later than the last update
            if (GameUtil.IsLaterOrEqual(timestamp, _db.Statistics.progress.LastIdleReward)) {
	            _db.Statistics.progress.LastIdleReward = timestamp;
            }
		}
	}
}
