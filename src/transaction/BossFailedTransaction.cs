/*
 * Applies the consequences of a failed boss attempt. The elapsed time is taken off temporary
 * boosts, the HyperDrive temporary boost is discarded and the bounty rush count is reset to zero.
 * Only the elapsed time is persisted, in binary or JSON. These transactions never merge, so each
 * one counts as a single database increment.
 */
using UnityEngine;

namespace aldetor.transaction
{
    public class BossFailedTransaction : TransactionV1
    {
        private double timeElapsed;

        /// <summary>
        /// This flag is not persisted, so instances restored from a stream or JSON apply without
        /// notifying boost or bounty rush listeners.
        /// </summary>
        bool withEvents = false;

        public BossFailedTransaction()
        {
        }

        public BossFailedTransaction(double _timeElapsed, bool _withEvents = false)
        {
            this.timeElapsed = _timeElapsed;
            withEvents = _withEvents;
        }

        public override int DBIncrement => 1;

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(timeElapsed);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            timeElapsed = _stream.ReadDouble();
        }

        public override string ToJson()
        {
            json json = new json(this);
            json.te = timeElapsed;
            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            this.timeElapsed = json.te;
            fromJson(json);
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

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Time is reduced before the HyperDrive boost is discarded. The counter reset always
            // runs and ignores _reApply.
            _db.ShipData.boosts.ReduceTemporaryBoostTime(timeElapsed);
            _db.ShipData.boosts.DiscardTemporaryBoost(BoostManager.TemporaryBoostType.HyperDrive);
            _db.ShipData.boosts.BountyRushCount = 0;

            if (withEvents)
            {
                BoostManager.Instance.NotifyUpdatedBoosts();
                BountyRushContext.Instance.NotifyChanged();
            }
        }

        public class json : TransactionV1Json
        {
            public double te;
            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
