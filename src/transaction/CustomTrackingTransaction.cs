/*
 * Carries an id string and a float value as a transaction. CheckPreConditions always passes, and
 * Apply leaves the TransactionDB unchanged. The stream form writes id then value, and the JSON
 * form names them id and va.
 */
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class CustomTrackingTransaction : TransactionV1
	{
		string id;
		float value;

		// <<<< PRIVATE METHODS >>>>
		public CustomTrackingTransaction()
		{
		}
		
		public CustomTrackingTransaction(string _id, float _val)
		{
			id = _id;
			value = _val;
		}
		// <<<< PUBLIC METHODS >>>>
		
		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(id);
			// The value is written as a float and read back with ReadFloat; the write and the read
			// must stay matched.
			_stream.Write(value);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			id = _stream.ReadString();
			value = _stream.ReadFloat();
		}

		
		public class json : TransactionV1Json
		{
			public string id;
			public float va;
			
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new CustomTrackingTransaction.json(this);
			j.id = id;
			j.va = value;
			return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			// Base fields come from the parsed object first; the two fields of this class are
			// copied after.
			fromJson(d);
			id = d.id;
			value = d.va;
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
			return true;
		}
		
		public override void Apply(TransactionDB _db, bool _reapply)
		{
		}
	}
}
