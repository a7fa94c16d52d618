using System;

using aldetor.transaction;

namespace aldetor.transaction {
	/// <summary>
	/// Marks the start or end of a play session; a start followed by an end adds the time between
	/// them to PlayTime.
	/// </summary>
	public class SessionTransaction : TransactionV1 {
		public enum Type
		{
			SessionStart = 0,
			SessionEnd,
		}
		private Type type;

		public SessionTransaction() : base() { }

		public SessionTransaction(Type _type) {
			type = _type;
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
			_stream.Write((int)type);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			type = (Type)_stream.ReadInt();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		public class json : TransactionV1Json {
			public int ty;
			public int time;
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}
		public override string ToJson() {
			json data = new json(this);
			data.ty = (int)type;
			// Seconds since 1970 derived from the base Timestamp ticks; fromJson does not read
			// this value back.
			data.time = (int)new DateTime(Timestamp).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
			type = (Type)data.ty;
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
			if (type == Type.SessionStart) {
                _db.Statistics.progress.LastSessionStart = new DateTime(Timestamp);
            }
			if (type == Type.SessionEnd) {
                DateTime start = _db.Statistics.progress.LastSessionStart;
                // An end is counted only when a start was recorded after 2017-01-01; after each
                // counted end the start is reset to tick 0, so a second end without a new start
                // adds nothing.
                if (start.CompareTo(new System.DateTime(2017, 1, 1)) > 0) {
                    DateTime end = new DateTime(Timestamp);
                    // Example: a start at 10:00:00 and an end at 10:25:30 add 1530 seconds.
                    _db.Statistics.progress.PlayTime += end.Subtract(start).TotalSeconds;
                    _db.Statistics.progress.LastSessionStart = new DateTime(0);
                }
			}
		}

		/// Debug info
		public override void Draw() { }
	}
}
