/*
 * A transaction that accepts an incoming friend invite from one user id. The id follows the base
 * fields in the binary stream and is the id field in JSON. Applying it calls AcceptIncomingInvite
 * on the inventory's friend data. It never merges with another transaction and has no
 * preconditions.
 */
using UnityEngine;

namespace aldetor.transaction
{
	public class AcceptFriendInviteTransaction : TransactionV1
	{
		private string userId;

		public AcceptFriendInviteTransaction()
		{
		}

		public AcceptFriendInviteTransaction(string _userId)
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

		/// <summary>
		/// The json overload fills the shared base fields, so only the user id is read here.
		/// </summary>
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
			_db.Inventory.friends.AcceptIncomingInvite(userId);
		}

        public override void Draw()
        {

        }

        /// <summary>
        /// Serializable, so JsonUtility writes id next to the base fields.
        /// </summary>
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
