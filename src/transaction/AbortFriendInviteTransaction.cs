/*
 * A friend-invite cancellation stored as a transaction. It carries one user id, written after the
 * base fields in both the binary stream and the JSON form. Applying it removes that user from the
 * outgoing invites and from the friends list. It never merges with other transactions and has no
 * preconditions.
 */
using UnityEngine;

namespace aldetor.transaction
{
	public class AbortFriendInviteTransaction : TransactionV1
	{
		private string userId;

		public AbortFriendInviteTransaction()
		{
		}

		public AbortFriendInviteTransaction(string _userId)
		{
			userId = _userId;
		}

		public override int DBIncrement
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// The base fields must go first, because Deserialize reads them back in the same order
		/// before the user id.
		/// </summary>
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

		public override string ToJson()
		{
			return JsonUtility.ToJson(new json(this)
			{
				id = userId
			});
		}

		public override void fromJson(string _json)
		{
			json obj = JsonUtility.FromJson<json>(_json);
			fromJson(obj);

			userId = obj.id;
		}

		public override bool CanBeMerged(TransactionV1 _other)
		{
			return false;
		}

		public override void Merge(TransactionV1 _other)
		{
			// NOT NEEDED
		}

		public override bool CheckPreConditions(TransactionDB _db)
		{
			return true;
		}

		public override void Apply(TransactionDB _db, bool _reapply)
		{
			_db.Inventory.friends.RemoveOutgoingInvite(userId);
			_db.Inventory.friends.RemoveFriend(userId);
		}

        public override void Draw()
        {

        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public string id;

            public json( TransactionV1 _transaction )
                : base( _transaction )
            {
            }
        }
	}
}
