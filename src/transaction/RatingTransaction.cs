/*
 * Records a player's answer to the rating popup as a transaction; applying it bumps the rating
 * counter and stores the answer and its time in the database statistics. The binary stream holds
 * the DateTime and the result as an int, while JSON holds whole seconds since 1970-01-01, so
 * Serialize/Deserialize and ToJson/fromJson each mirror their own field order and encoding.
 */
using System;
using aldetor.ui;
using UnityEngine;

namespace aldetor.transaction
{
    public class RatingTransaction : TransactionV1
    {
        public RatingTransaction() {}

        public RatingTransaction(DateTime _timestamp, RatingPopupScreen.RatingResult _result)
        {
            time = _timestamp;
            result = _result;
        }

        private RatingPopupScreen.RatingResult result;
        private DateTime time;

        public override int DBIncrement { get { return 1; } }
        
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            // Deserialize reads time first, then result, so these two writes must stay in this
            // order.
            _stream.Write(time);
            _stream.Write((int)result);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            time = _stream.ReadDateTime();
            result = (RatingPopupScreen.RatingResult)_stream.ReadInt();
        }

        public override string ToJson ()
        {
            json _json = new json(this);

            // Truncates to whole seconds: 1970-01-01 00:01:30.9 becomes 90, so the sub-second part
            // does not survive a JSON round trip.
            _json.t = (int)(time.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            _json.r = (int)(result);
            return JsonUtility.ToJson(_json); 
        }

        public override void fromJson (string _json)
        {
            json _data = JsonUtility.FromJson<json>(_json);
            fromJson(_data);
			time = new DateTime(1970, 1, 1).AddSeconds( (double)_data.t );
			result = (RatingPopupScreen.RatingResult)_data.r;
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
		/// Apply
		/// </summary>

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Every apply counts one more answer, and the timestamp and answer are overwritten, so
            // only the latest rating is kept.
            _db.Statistics.rating.Count++;
            _db.Statistics.rating.Timestamp = time;
            _db.Statistics.rating.Answer = result;
        }

        public override void Draw()
        {

        }

        [Serializable]
        public new class json : TransactionV1Json
        {
            public int r;
            public int t;
            
            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
