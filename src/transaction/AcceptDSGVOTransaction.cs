/*
 * A transaction that records the player's answer to the DSGVO consent prompt as one bool. The bool
 * follows the base fields in the binary stream and travels as the ac field in JSON. Applying it
 * copies the value into the statistics meta data. It never merges and has no preconditions.
 */
using aldetor.transaction.db;
using UnityEngine;

namespace aldetor.transaction
{
	public class AcceptDSGVOTransaction : TransactionV1
	{
		private bool accepted;

		public AcceptDSGVOTransaction()
		{
		}

		public AcceptDSGVOTransaction(bool _accepted)
		{
			accepted = _accepted;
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
			_stream.Write(accepted);
		}

		/// <summary>
		/// Reads in the same order Serialize writes: the base fields, then the bool.
		/// </summary>
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			accepted = _stream.ReadBool();
		}

		public override string ToJson()
		{
			return JsonUtility.ToJson(new json(this)
			{
				ac = accepted
			});
		}

		public override void fromJson(string _json)
		{
			// The base fromJson overload restores the version, timestamp and build fields, and
			// then the flag is taken from ac.
			json obj = JsonUtility.FromJson<json>(_json);
			fromJson(obj);

			accepted = obj.ac;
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
		/// Sets acceptance to the stored accepted value.
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reapply)
		{
			_db.Statistics.meta.DSVGOAccepted = accepted;
		}


        public override void Draw()
        {

        }

        public class json : TransactionV1Json
        {
            public bool ac;

            public json( TransactionV1 _transaction )
                : base( _transaction )
            {
            }
        }
    }
}
