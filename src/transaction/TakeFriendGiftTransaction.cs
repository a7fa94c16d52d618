/*
 * Credits a friend gift. Apply adds count Friend_Token items to the TransactionDB inventory and
 * records the gift's message id through MQMessages.AddMsgId, with no precondition. Both the binary
 * and the JSON form carry the message id and count.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
	public class TakeFriendGiftTransaction : TransactionV1
	{
		private string	messageId;
		private int		count;

		public TakeFriendGiftTransaction() {}
		public TakeFriendGiftTransaction(
			string _msgId,
			int _count)
		{
			this.messageId	= _msgId;
			this.count		= _count;
		}

		public override int DBIncrement
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes the message id and then the count after the base fields, and Deserialize reads
		/// them back in the same order.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(this.messageId);
			_stream.Write(this.count);
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			this.messageId	= _stream.ReadString();
			this.count		= _stream.ReadInt();
		}

		public override string ToJson()
		{
			json jdata	= new json(this){
				msg	= this.messageId,
				co	= this.count,
			};
			return JsonUtility.ToJson(jdata);
		}
		public override void fromJson(string _json)
		{
			json jdata	= JsonUtility.FromJson<json>(_json);
			base.fromJson(jdata);
			this.messageId	= jdata.msg;
			this.count		= jdata.co;
		}

		public override bool CanBeMerged(TransactionV1 _other)
		{
			return false;
		}

		public override void Merge(TransactionV1 _other)
		{
		}

		public override bool CheckPreConditions(TransactionDB _db)
		{
			return true;
		}

		/// <summary>
		/// The inventory and the message record change on every call; tracking is sent only when
		/// _reapply is false.
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reapply)
		{
			_db.Inventory.Consumables.AddItemToInventory(WalletManager.ConsumableItemType.Friend_Token, this.count);
			_db.MQMessages.AddMsgId(this.messageId);
			if (!_reapply)
				tracking.TrackingUtility.TrackItemGiven("Friend_Gift", WalletManager.ConsumableItemType.Friend_Token, this.count);
		}



		/// <summary>
		/// msg and co are the JSON keys used by ToJson and fromJson.
		/// </summary>
		[Serializable]
		public class json : TransactionV1Json
		{
			public string msg;
			public int co;

			public json(TransactionV1 _transaction) : base(_transaction) {}
		}
	}
}
