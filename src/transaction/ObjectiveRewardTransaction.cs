/*
 * Grants an objective reward of crystals. Applying it adds the amount to the inventory's crystal
 * total and, when the constructor asked for it, notifies WalletManager of the increase.
 * Preconditions always pass and merging is off, so each reward is applied exactly as built. The
 * type string and crystal amount travel in the binary stream and as JSON fields t and co.
 */
using UnityEngine;
using aldetor;

namespace aldetor.transaction
{
	public class ObjectiveRewardTransaction : TransactionV1
	{
		#region data

		private string	type;
		private double	crystals;

		/// <summary>
		/// Only the constructor sets this flag; neither Serialize nor ToJson writes it, so an
		/// instance rebuilt from either form has it false and raises no event.
		/// </summary>
		private bool	withEvents;

		#endregion

		#region init

		public ObjectiveRewardTransaction()
		{

		}

		public ObjectiveRewardTransaction(string _type, double _crystals, bool _withEvetns = false) {

			this.type				= _type;
			this.crystals			= _crystals;

			this.withEvents = _withEvetns;

		}

		#endregion

		#region Transaction implementation

		public override int DBIncrement { get { return 1; } }

		/// <summary>
		/// Writes type and then crystals after the base fields; Deserialize reads them in the same
		/// order.
		/// </summary>
		public override void Serialize( DataStream _stream )
		{
			base.Serialize( _stream );

			_stream.Write( type );
			_stream.Write( crystals );

		}

		public override void Deserialize( DataStream _stream )
		{
			base.Deserialize( _stream );

			type = _stream.ReadString();
			crystals = _stream.ReadDouble();

		}

		public override string ToJson()
		{
			json json = new json(this) {

				t = this.type,
				co = this.crystals
			};


			return JsonUtility.ToJson(json);
		}

		public override void fromJson(string _json)
		{
			json json = JsonUtility.FromJson<json>(_json);

			this.fromJson(json);

			this.type = json.t;
			this.crystals = json.co;
		}

		#endregion

		#region ITransaction implementation

		public override bool CanBeMerged(TransactionV1 _other) {

			return false;

		}

		public override void Merge(TransactionV1 _other) {
			// Nothing to do
		}

		public override bool CheckPreConditions(TransactionDB _db) {

			return true;

		}

		/// <summary>
		/// _reApply is not checked, so the crystals are added on every call; the notification
		/// follows only when withEvents is set.
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reApply) {
			
			_db.Inventory.Currencies.Crystals += this.crystals;

			if(withEvents){
				WalletManager.Instance.NotifyCrystalsIncreased(crystals);
			}

		}

		public override void Draw() {
			// No implementation
		}

		#endregion

		#region serialization

		[System.Serializable]
		public class json : TransactionV1Json {

			public string t;
			public double co;

			public json(TransactionV1 _transaction) : base(_transaction) {

			}
		}

		#endregion
	}
}
