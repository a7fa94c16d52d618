using System;

using aldetor.transaction;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.transaction {
	/// <summary>
	/// Records friend tokens sent as a gift to one user, limited to once per user per day.
	/// </summary>
	public class SendFriendGiftTransaction : TransactionV1 {
		private string userId;
		private DateTime localtime;
		private int count;
		private bool withEvents;

		public SendFriendGiftTransaction() : base() { }

		public SendFriendGiftTransaction(string _userId, int _count, DateTime _localTime, bool _withEvents = false) {
			userId = _userId;
			count = _count;
			// Cut down to the day, so the gift counter in CheckPreConditions and Apply uses one
			// key for the whole day.
			localtime = _localTime.GetDayDateTime();
			withEvents = _withEvents;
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
			_stream.Write(userId);
			_stream.Write(count);
			_stream.Write(localtime);
		}

		public override void Deserialize(DataStream _stream) {
			base.Deserialize(_stream);
			userId = _stream.ReadString();
			count = _stream.ReadInt();
			localtime = _stream.ReadDateTime();
		}

		/// <summary>
		/// Converts this transaction to and from JSON
		/// </summary>

		public class json : TransactionV1Json {
			public string id;
			public int co;
			public int time;
			public json(TransactionV1 _transaction) : base(_transaction) { }
		}

		public override string ToJson() {
			json data = new json(this);
			data.id = userId;
			data.co = count;
			// JSON keeps whole Unix seconds in an int, while the binary stream keeps the full
			// DateTime.
			data.time = localtime.ToUnixtime();
			return UnityEngine.JsonUtility.ToJson(data);
		}

		public override void fromJson(string _json) {
			json data = UnityEngine.JsonUtility.FromJson<json>(_json);
			fromJson(data);
			userId = data.id;
			count = data.co;
			localtime = aldetor.util.DateTimeUtil.FromUnixtime(data.time);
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
			// Rejects a second gift to the same user on the same day; the counter key joins
			// "gift_" and the user id.
			if (_db.Inventory.friends.friendsCounter.GetCount("gift_" + userId, localtime) > 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Apply all aspects of this transaction to the DB
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reapply) {
			_db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.Friend_Token, count);
			_db.Inventory.friends.friendsCounter.IncCount("gift_" + userId, localtime);
			// Only instances built with _withEvents notify the wallet; the parameterless
			// constructor leaves it false and no stream or JSON field restores it.
			if (withEvents) {
				WalletManager.Instance.NotifyInventoryChanged();
			}

			// Do not track on reapply
			if (!_reapply) {
				TrackingUtility.TrackItemGiven("Send_Friend_Gift", WalletManager.ConsumableItemType.Friend_Token, count);
			}
		}
	}
}
