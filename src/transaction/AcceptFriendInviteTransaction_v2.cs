/*
 * Accepts an incoming friend invite like AcceptFriendInviteTransaction, and also carries the id of
 * the message tied to the invite. Both strings follow the base fields in the binary stream, user
 * id first, and map to id and msg in JSON. Applying it accepts the invite and then records the
 * message id through MQMessages.AddMsgId. It never merges and has no preconditions.
 */
using UnityEngine;

namespace aldetor.transaction
{
	public class AcceptFriendInviteTransaction_v2 : TransactionV1
	{
		private string userId;
		private string messageId;

		public AcceptFriendInviteTransaction_v2()
		{
		}

		public AcceptFriendInviteTransaction_v2(string _userId, string _messageId)
		{
			userId = _userId;
			messageId = _messageId;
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
			_stream.Write(messageId);
		}

		/// <summary>
		/// Must read the user id and then the message id, the order Serialize writes them; reading
		/// them the other way round would swap the two strings.
		/// </summary>
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			userId = _stream.ReadString();
			messageId = _stream.ReadString();
		}

		public override string ToJson()
		{
			return JsonUtility.ToJson(new json(this)
			{
				id = userId,
				msg = messageId
			});
		}

		public override void fromJson(string _json)
		{
			json obj = JsonUtility.FromJson<json>(_json);
			fromJson(obj);

			userId = obj.id;
			messageId = obj.msg;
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
			_db.MQMessages.AddMsgId(messageId);
		}

        public override void Draw()
        {

        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public string id;
            public string msg;

            public json( TransactionV1 _transaction )
                : base( _transaction )
            {
            }
        }
	}
}
