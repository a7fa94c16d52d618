/*
 * Clears a user from the friend data by dropping their incoming invite and removing them as a
 * friend, keyed by the stored user id. The id travels as one string on the stream and under the
 * JSON name id. There is no precondition and no merging.
 */
using System;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class DenyFriendInviteTransaction : TransactionV1
	{
		string userId;

		// <<<< PRIVATE METHODS >>>>
		public DenyFriendInviteTransaction()
		{
		}

		public DenyFriendInviteTransaction(string _userId)
		{
			userId = _userId;
		}

		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(userId);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			userId = _stream.ReadString();
		}

		[System.Serializable]
		public class json : TransactionV1Json
		{
			public string	id;
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new DenyFriendInviteTransaction.json(this);
			j.id = userId;
			return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			fromJson(d);
			userId = d.id;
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
            // Both removals run, in this order, on every apply; the _reapply flag is not
            // consulted.
            _db.Inventory.friends.RemoveIncomingInvite(userId);
            _db.Inventory.friends.RemoveFriend(userId);
		}

		public override void Draw()
		{
		}
	}
}
