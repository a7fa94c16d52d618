/*
 * Spends one bounty rush charge stored in the ship boosts and notifies the bounty rush context. It
 * adds no fields to the base transaction data, so its JSON carries only what the base json class
 * holds.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class ReduceBountyRushTransaction : TransactionV1
    {
        public ReduceBountyRushTransaction()
        {
            
        }


        public override int DBIncrement { get { return 1; } }

        public override string ToJson ()
        {
            json _json = new json(this);
            return JsonUtility.ToJson(_json); 
        }

        public override void fromJson (string _json)
        {
            json _data = JsonUtility.FromJson<json>(_json);
            fromJson(_data);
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
            // Requires at least one charge, so with a count of zero the transaction is refused and
            // the decrement in Apply cannot go below zero when this check runs first.
            return _db.ShipData.boosts.BountyRushCount > 0;
        }

        /// <summary>
		/// Apply
		/// </summary>

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.ShipData.boosts.BountyRushCount--;
            // Notified after the decrement so listeners read the new count.
            BountyRushContext.Instance.NotifyChanged();
        }
        
        
        [Serializable]
        public new class json : TransactionV1Json
        {
            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
