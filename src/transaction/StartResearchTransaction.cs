/*
 * Starts a research timer for a category and pays its item cost. Callers give category and id to
 * the constructor, then call SetTiming and AddCost before the transaction is checked or saved;
 * without SetTiming the timer gets a default DateTime and zero duration. CheckPreConditions
 * refuses a category whose timer already exists, or any cost the inventory cannot cover, and Apply
 * then deducts every item and sets the timer.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using aldetor.transaction;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.transaction {
	public class StartResearchTransaction : TransactionV1 {
		private string category;
		private string id;
		private DateTime timestamp;
		private float duration;
		/// <summary>
		/// Item type to amount, summed per type by AddCost.
		/// </summary>
		private Dictionary<WalletManager.ConsumableItemType, int> cost = new Dictionary<WalletManager.ConsumableItemType, int>();

		public StartResearchTransaction() : base() { }

		public StartResearchTransaction(string _category, string _id) {
			category = _category;
			id = _id;
		}

		public void SetTiming(DateTime _start, float _duration) {
			timestamp = _start;
			duration = _duration;
		}

		public void AddCost(WalletManager.ConsumableItemType _type, int _amount) {
			// Repeated types add up: AddCost(T, 3) followed by AddCost(T, 2) stores 5.
			if (cost.ContainsKey(_type)) {
				cost[_type] += _amount;
			} else {
				cost.Add(_type, _amount);
			}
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
			_stream.Write(category);
			_stream.Write(id);
			_stream.Write(timestamp);
			_stream.Write(duration);
			// The count precedes the pairs so Deserialize knows how many to read; the cost block
			// must stay last in both methods.
			_stream.Write(cost.Count);
			foreach(KeyValuePair<WalletManager.ConsumableItemType, int> kvp in cost) {
				_stream.Write((int)kvp.Key);
				_stream.Write(kvp.Value);
			}
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			category = _stream.ReadString();
			id = _stream.ReadString();
			timestamp = _stream.ReadDateTime();
			duration = _stream.ReadFloat();
			int count = _stream.ReadInt();
			cost.Clear();
			for (int i = 0; i < count; ++i) {
				// Arguments are evaluated left to right, so each type is read before its amount,
				// as they were written.
				cost.Add((WalletManager.ConsumableItemType)_stream.ReadInt(), _stream.ReadInt());
			}
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		public class json : TransactionV1Json {
			public string ca;
			public string id;
			public int st;
			public float du;
			public List<jsonIntInt> co = new List<jsonIntInt>();
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}
		public override string ToJson() {
			json data = new json(this);
			data.ca = category;
			data.id = id;
			// JSON stores the start as Unix time, while the stream writes the DateTime itself.
			data.st = timestamp.ToUnixtime();
			data.du = duration;
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in cost) {
				data.co.Add(new jsonIntInt((int)kvp.Key, kvp.Value));
			}
			return JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = JsonUtility.FromJson<json>(_json);
			fromJson(data);
			category = data.ca;
			id = data.id;
			timestamp = DateTimeUtil.FromUnixtime(data.st);
			duration = data.du;
			cost.Clear();
			foreach (jsonIntInt ii in data.co) {
				cost.Add((WalletManager.ConsumableItemType)ii.k, ii.v);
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
			// Only one research per category: an existing timer blocks a new start.
			if (_db.Statistics.timers.HasEntry(category)) {
				return false;
			}
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in cost) {
				// Every cost entry must be covered; a single item short fails the whole start.
				if (_db.Inventory.Consumables.GetItemCount(kvp.Key) < kvp.Value) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Apply all aspects of this transaction to the DB
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reapply) {
			// Remove resources
			foreach (KeyValuePair<WalletManager.ConsumableItemType, int> kvp in cost) {
				_db.Inventory.Consumables.ReduceItemCount(kvp.Key, kvp.Value);
				// Items are deducted on reapply too; only tracking is skipped.
				if (!_reapply) {
					TrackingUtility.TrackItemSpent("Research", kvp.Key, kvp.Value);
				}
			}

			// Set the timer
			_db.Statistics.timers.SetTime(category, id, timestamp, duration);
		}
	}
}
