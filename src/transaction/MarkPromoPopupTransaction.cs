/*
 * Records the moment from which the promo popup is suppressed. Apply copies the stored timestamp
 * into the inventory's promo.DontShowPopupToday.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class MarkPromoPopupTransaction : TransactionV1
    {
        private DateTime timestamp;

        public MarkPromoPopupTransaction()
        {
        }

        public MarkPromoPopupTransaction(DateTime _time)
        {
            timestamp = _time;
        }

        public override int DBIncrement
        {
            get { return 1; }
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(timestamp);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            timestamp = _stream.ReadDateTime();
        }

        public override string ToJson()
        {
            json j = new json(this);
            // JSON keeps whole seconds since 1970-01-01 as an int. Example: 1970-01-02 12:00 gives
            // 129600, and any fraction of a second is dropped by the cast.
            j.time = (int)timestamp.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            return JsonUtility.ToJson(j);
        }

        public override void fromJson(string _json)
        {
            json j = JsonUtility.FromJson<json>(_json);
            fromJson(j);

            // Rebuilt from the same 1970-01-01 base, so a JSON round trip loses the sub-second
            // part and yields a DateTime of unspecified kind.
            timestamp = new DateTime(1970, 1, 1).AddSeconds(j.time);
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            // no mergin
            return false;
        }

        public override void Merge(TransactionV1 _other)
        {
            // no mergin
        }

        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Always accepted, and a later instance simply overwrites the earlier timestamp.
            return true;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Inventory.promo.DontShowPopupToday = timestamp;
        }

        public class json : TransactionV1Json
        {
            public int time;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
