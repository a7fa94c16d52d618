/*
 * A transaction that activates a promotion for a time window, holding a promo id plus start and
 * end times. The binary stream writes the id string and both DateTime values after the base
 * fields. JSON stores the times as whole seconds since the Unix epoch in st and en. Applying it
 * passes all three values to the inventory's promo data; it never merges and has no preconditions.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class ActivatePromoTransaction : TransactionV1
    {
        private string promoId;
		private System.DateTime startTime;
		private System.DateTime endTime;

        public ActivatePromoTransaction()
        {
        }

        public ActivatePromoTransaction(string _id, System.DateTime _startTime, System.DateTime _endTime)
        {
            promoId = _id;
			startTime = _startTime;
			endTime = _endTime;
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
            _stream.Write(promoId);
			_stream.Write(startTime);
			_stream.Write(endTime);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            promoId = _stream.ReadString();
			startTime = _stream.ReadDateTime();
			endTime = _stream.ReadDateTime();
        }

        public override string ToJson()
        {
            return JsonUtility.ToJson(new json(this)
            {
                id = promoId,
				st = (int)startTime.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds,
				en = (int)endTime.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds
            });
        }

        public override void fromJson(string _json)
        {
            json obj = JsonUtility.FromJson<json>(_json);
            fromJson(obj);
            promoId = obj.id;
			// Rebuilds each time by adding the stored seconds to the epoch. The result has
			// DateTimeKind Unspecified, whatever kind the original value had.
			startTime = new System.DateTime(1970, 1, 1).AddSeconds(obj.st);
			endTime = new System.DateTime(1970, 1, 1).AddSeconds(obj.en);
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

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Inventory.promo.ActivatePromo(promoId, startTime, endTime);
        }

        public class json : TransactionV1Json
        {
            public string id;
			public int st;
			public int en;

            public json(TransactionV1 _transaction)
                : base(_transaction)
            {
            }
        }
    }
}
