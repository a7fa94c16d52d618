/*
 * Records an id string as a transaction without changing the TransactionDB. Apply is empty and
 * CheckPreConditions always returns true, so the id only travels through the binary and JSON
 * forms.
 */
using UnityEngine;

namespace aldetor.transaction
{
	public class TrackAdIdTransaction : TransactionV1
	{
		private string id;
		public TrackAdIdTransaction() {}
		public TrackAdIdTransaction(string _id)
		{
			this.id	= _id;
		}

		public override int DBIncrement
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// The id is the only field written after the base fields.
		/// </summary>
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(this.id);
		}

		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			this.id	= _stream.ReadString();
		}

		public override string ToJson()
		{
			json jdata	= new json(this){
				id	= this.id,
			};
			return JsonUtility.ToJson(jdata);
		}
		public override void fromJson(string _json)
		{
			json jdata	= JsonUtility.FromJson<json>(_json);
			base.fromJson(jdata);
			this.id	= jdata.id;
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
		/// Leaves the db untouched, on first application and on replay alike.
		/// </summary>
		public override void Apply(TransactionDB _db, bool _reapply) { }



		public class json : TransactionV1Json
		{
			public string id;
			public json(TransactionV1 _transaction) : base(_transaction) {}
		}
	}
}
