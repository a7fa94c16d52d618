/*
 * Grants crystals tied to an id that doubles as a tutorial key. The precondition refuses an id
 * whose key already exists, and Apply sets the key before adding the crystals, so a second
 * transaction with the same id fails its check. Apply can also notify WalletManager and, on the
 * first application of a positive amount, report the crystals to tracking. The id and amount
 * travel in the binary stream and as JSON fields id and cr.
 */
using UnityEngine;
using aldetor;

namespace aldetor.transaction
{
	public class OneTimeRewardTransaction : TransactionV1
	{
		#region data

		private string	id;
		private double	crystals;

		/// <summary>
		/// Only the constructor sets this flag; the stream and JSON forms leave it out, so rebuilt
		/// instances have it false.
		/// </summary>
		private bool	withEvents;

		#endregion

		#region init

		public OneTimeRewardTransaction()
		{

		}

		public OneTimeRewardTransaction(string _id, double _crystals, bool _withEvents = false) {

			this.id				= _id;
			this.crystals		= _crystals;

			this.withEvents = _withEvents;

		}

		#endregion

		#region Transaction implementation

		public override int DBIncrement { get { return 1; } }

		public override void Serialize( DataStream _stream )
		{
			base.Serialize( _stream );

			_stream.Write( this.id );
			_stream.Write( this.crystals );

		}

		public override void Deserialize( DataStream _stream )
		{
			base.Deserialize( _stream );

			this.id = _stream.ReadString();
			this.crystals = _stream.ReadDouble();

		}

		public override string ToJson()
		{
			json json = new json(this) {
				id = this.id,
				cr = this.crystals
			};


			return JsonUtility.ToJson(json);
		}

		public override void fromJson(string _json)
		{
			json json = JsonUtility.FromJson<json>(_json);

			this.fromJson(json);

			this.id = json.id;
			this.crystals = json.cr;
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

			// Example: once the key "intro" is stored, this returns false for any transaction
			// whose id is "intro".
			return ! _db.TutorialData.ExistsTutorialKey(this.id);

		}

		public override void Apply(TransactionDB _db, bool _reApply) {

			// The key is set before the crystals are added, so any later transaction with this id
			// fails its precondition.
			_db.TutorialData.SetTutorialKey( this.id, true );
			
			_db.Inventory.Currencies.Crystals += this.crystals;

			if(withEvents){
				WalletManager.Instance.NotifyCrystalsIncreased(crystals);
			}

			// Skipped on reapplication and for zero or negative amounts; the tracking label is
			// "one_time_" followed by the id.
			if (!_reApply && this.crystals > 0d)
			{
			    aldetor.tracking.TrackingUtility.TrackCrystalsGiven("one_time_" + this.id, this.crystals);
            }
            

		}

		public override void Draw() {
			// No implementation
		}

		#endregion

		#region serialization

		[System.Serializable]
		public class json : TransactionV1Json {

			public string id;
			public double cr;

			public json(TransactionV1 _transaction) : base(_transaction) {

			}
		}

		#endregion
	}
}
