using aldetor.transaction;
using System;

namespace aldetor.transaction {
	/// <summary>
	/// Stores which chest id is current; applying it overwrites the previous id.
	/// </summary>
	public class SetCurrentChestTransaction : TransactionV1 {
		private string id;

		public SetCurrentChestTransaction() : base() { }

		public SetCurrentChestTransaction(string _id) {
			id = _id;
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
			_stream.Write(id);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			id = _stream.ReadString();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		[Serializable]
		public class json : TransactionV1Json {
			public string id;
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}

		public override string ToJson() {
			json data = new json(this);
			data.id = id;
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
			id = data.id;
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
			_db.Statistics.chests.CurrentChestId = id;
		}
	}
}
