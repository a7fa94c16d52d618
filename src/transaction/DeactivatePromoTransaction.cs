/*
 * Records that a promotion is switched off at a given time by passing the stored id and time to
 * DeactivatePromo on the inventory's promo data. It has no precondition. It carries a string and a
 * DateTime on the stream, and an id plus whole seconds since 1970-01-01 in JSON.
 */
using System;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;

namespace aldetor.transaction
{
	public class DeactivatePromoTransaction : TransactionV1
	{
		string		promoId;
        DateTime    time;

		// <<<< PRIVATE METHODS >>>>
		public DeactivatePromoTransaction()
		{
		}

		public DeactivatePromoTransaction(string _id, DateTime _time)
		{
			promoId = _id;
			time = _time;
		}

		// TransactionV1 HOOKS
		public override int DBIncrement { get{ return(1); } }
		
		// Serialization:
		public override void Serialize(DataStream _stream)
		{
			base.Serialize(_stream);
			_stream.Write(promoId);
            _stream.Write(time);
		}
		public override void Deserialize(DataStream _stream)
		{
			base.Deserialize(_stream);
			promoId = _stream.ReadString();
            time = _stream.ReadDateTime();
		}

		
		public class json : TransactionV1Json
		{
			public string	id;
			public int		time;
			
			public json(TransactionV1 _transaction)
				: base(_transaction)
			{}
		}
		public override string ToJson()
		{
			var j = new DeactivatePromoTransaction.json(this);
			j.id = promoId;
            // Subtracting 1970-01-01 and casting to int keeps only whole seconds. For example, a
            // time 1.75 seconds after 1970-01-01 00:00 is written as 1, so JSON loses the
            // sub-second part that Serialize keeps.
            j.time = (int)time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            return(JsonUtility.ToJson(j));
		}
		public override void fromJson(string _json)
		{
			var d = JsonUtility.FromJson<json>(_json);
			fromJson(d);
			promoId = d.id;
			// Rebuilds the DateTime from the stored seconds; the result always has unspecified
			// kind.
			time = new DateTime(1970,1,1).AddSeconds(d.time);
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
			return(true);
		}
		
		public override void Apply(TransactionDB _db, bool _reApply)
		{
			_db.Inventory.promo.DeactivatePromo(promoId, time);
		}
	}
}
