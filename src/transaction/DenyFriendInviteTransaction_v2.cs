/*
 * Removes a user as a friend and records, in the MQMessages store, the id of the message that
 * carried the invite. Both ids are written to the stream as strings, userId first, and appear in
 * JSON as id and msg.
 */
using System;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class DenyFriendInviteTransaction_v2 : TransactionV1
	{
		string userId;
		string messageId;

		// <<<< PRIVATE METHODS >>>>
		public DenyFriendInviteTransaction_v2()
		{
		}

		public DenyFriendInviteTransaction_v2(string _userId, string _messageId)
		{
			userId = _userId;
			messageId = _messageId;
		}

		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(userId);
			_stream.Write(messageId);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			userId = _stream.ReadString();
			messageId = _stream.ReadString();
		}

		[System.Serializable]
		public class json : TransactionV1Json
		{
			public string	id;
			public string	msg;
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new json(this);
			j.id = userId;
			j.msg = messageId;
			return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			fromJson(d);
			userId = d.id;
			messageId = d.msg;
		}
		
		public override bool CanBeMerged(TransactionV1 _other)
		{
			return(false);
		}
		public override void Merge(TransactionV1 _other)
		{
		}
		
		// TransactionV1 Logic:
		public override bool CheckPreConditions(TransactionDB _db)
		{
            return (true);
		}
		
		public override void Apply(TransactionDB _db, bool _reapply)
		{
			_db.Inventory.friends.RemoveFriend(userId);
			// Only the friend entry is removed here; the message id is then added to MQMessages.
			_db.MQMessages.AddMsgId(messageId);
		}

		public override void Draw()
		{
		}
	}
}
