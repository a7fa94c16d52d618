/*
 * Records a denied friend invitation. Applying it removes the user's outgoing invite and friend
 * entry from the inventory's friend list, then stores the message id with the message-queue
 * records. The two strings travel after the base fields, either in the binary stream or as JSON
 * fields id and msg, and both forms restore the same state. Preconditions always pass and merging
 * is off, so each denial is applied on its own.
 */
using UnityEngine;


namespace aldetor.transaction
{
	public class MQFriendsMgmtInviteDeniedTransaction : TransactionV1
	{
		#region data

		private string	userId;
		private string	messageId;

		#endregion

		#region init

		public MQFriendsMgmtInviteDeniedTransaction()
		{

		}

		public MQFriendsMgmtInviteDeniedTransaction(string _userId, string _messageId)
		{
			this.userId = _userId;
			this.messageId = _messageId;
		}

		#endregion

		#region Transaction implementation

		public override int DBIncrement { get { return 1; } }

		/// <summary>
		/// Writes userId and then messageId after the base fields; Deserialize must read them back
		/// in exactly this order.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);

			_stream.Write( this.userId );
			_stream.Write( this.messageId );
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);

			this.userId = _stream.ReadString();
			this.messageId = _stream.ReadString();
		}

		public override string ToJson()
		{
			json json = new json(this)
			{
				id = this.userId,
				msg = this.messageId
			};

			return JsonUtility.ToJson(json);
		}

		public override void fromJson(string _json)
		{
			json json = JsonUtility.FromJson<json>(_json);

			// Hands the parsed object to the fromJson overload that takes the json type, then
			// copies the two own fields.
			this.fromJson(json);

			this.userId = json.id;
			this.messageId = json.msg;
		}

		#endregion

		#region ITransaction implementation

		/// <summary>
		/// Never merges, so two denials stay two separate entries; Merge is therefore left empty.
		/// </summary>
		public override bool CanBeMerged(TransactionV1 _other)
		{
			return false;
		}

		public override void Merge(TransactionV1 _other)
		{
			// Nothing to do
		}

		public override bool CheckPreConditions(TransactionDB _db)
		{
			return true;
		}

		public override void Apply(TransactionDB _db, bool _reapply)
		{
			// Both removals key on the same userId, and messageId is recorded afterwards whatever
			// the removals found.
			_db.Inventory.friends.RemoveOutgoingInvite(this.userId);
			_db.Inventory.friends.RemoveFriend(this.userId);

			_db.MQMessages.AddMsgId(this.messageId);
		}

		public override void Draw()
		{
			// No implementation
		}

		#endregion

		#region serialization

		[System.Serializable]
		public class json : TransactionV1Json {
			public string id;
			public string msg;

			public json(TransactionV1 _transaction) : base(_transaction) {

			}
		}

		#endregion
	}
} // namespace aldetor.transaction
