/*
 * Records an incoming friend invitation from a message-queue message. Applying it adds an invite
 * for userId, with its time, to the inventory's friend list and stores the message id among the
 * handled messages. The binary form writes the id, time and message id after the base fields. The
 * JSON form stores the time as the int that DateTimeUtil.ToUnixtime returns and turns it back into
 * a DateTime with FromUnixtime.
 */
using UnityEngine;


namespace aldetor.transaction
{
	public class MQFriendsMgmtInviteTransaction : TransactionV1
	{
		#region data

		private string		userId;
		private System.DateTime	time;
		private string		messageId;

		#endregion

		#region init

		public MQFriendsMgmtInviteTransaction()
		{

		}

		public MQFriendsMgmtInviteTransaction(string _userId, System.DateTime _time, string _msgId)
		{
			this.userId = _userId;
			this.time = _time;
			this.messageId = _msgId;
		}

		#endregion

		#region Transaction implementation

		public override int DBIncrement { get { return 1; } }

		/// <summary>
		/// This sequence is the binary layout; Deserialize reads userId, time and messageId in the
		/// same order.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);

			_stream.Write( this.userId );
			_stream.Write( this.time );
			_stream.Write( this.messageId );
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);

			this.userId = _stream.ReadString();
			this.time = _stream.ReadDateTime();
			this.messageId = _stream.ReadString();
		}

		public override string ToJson()
		{
			json json = new json(this)
			{
				id = this.userId,
				time = aldetor.util.DateTimeUtil.ToUnixtime( this.time ),
				msg = this.messageId
			};

			return JsonUtility.ToJson(json);
		}

		/// <summary>
		/// Parses the text, passes it to the json-typed fromJson overload, then restores the time
		/// through DateTimeUtil.FromUnixtime.
		/// </summary>
		public override void fromJson(string _json)
		{
			json json = JsonUtility.FromJson<json>(_json);

			this.fromJson(json);

			this.userId = json.id;
			this.time = aldetor.util.DateTimeUtil.FromUnixtime( json.time );
			this.messageId = json.msg;
		}

		#endregion

		#region ITransaction implementation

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
			// CheckPreConditions always passes and _reapply is not consulted, so the invite is
			// added on every application.
			_db.Inventory.friends.AddIncomingInvite( this.userId, this.time );

			_db.MQMessages.AddMsgId( this.messageId );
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

			/// <summary>
			/// Holds the time in the form DateTimeUtil.ToUnixtime gives; fromJson converts it back
			/// with FromUnixtime.
			/// </summary>
			public int time;

			public string msg;

			public json(TransactionV1 _transaction) : base(_transaction) {

			}
		}

		#endregion
	}
} // namespace aldetor.transaction
