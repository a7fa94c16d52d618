/*
 * Records spending one consumable item to add a number of bounty rush charges to the ship's
 * boosts. Each use is a separate entry: merging is refused and DBIncrement is always 1.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class UseBountyRushTransaction: TransactionV1
    {
        [Serializable]
        public class json: TransactionV1Json
        {
            public int it;
            public int co;

            public json(TransactionV1 _transaction) : base(_transaction)
            {

            }
        }

        int rushCount;
        WalletManager.ConsumableItemType item;

        public override int DBIncrement => 1;
        public UseBountyRushTransaction() { }
        public UseBountyRushTransaction(WalletManager.ConsumableItemType _item, int _rushCount)
        {
            item = _item;
            rushCount = _rushCount;
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            // Binary layout: the item type as a 4-byte int, then rushCount; Deserialize reads the
            // same order.
            _stream.Write((Int32)item);
            _stream.Write(rushCount);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            item = (WalletManager.ConsumableItemType)_stream.ReadInt();
            rushCount = _stream.ReadInt();
        }

        public override string ToJson()
        {
            var json = new json(this);

            // it carries the item type and co carries rushCount.
            json.it = (Int32)item;
            json.co = rushCount;

            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            var json = JsonUtility.FromJson<json>(_json);

            // The subclass fields are set first and the base-class fields are restored afterwards
            // through the json overload.
            item = (WalletManager.ConsumableItemType)json.it;
            rushCount = json.co;

            fromJson(json);
        }

        public override bool CanBeMerged(TransactionV1 _other)
        {
            return false;
        }
        public override void Merge(TransactionV1 _other) { }
        public override bool CheckPreConditions(TransactionDB _db)
        {
            // Only one item is needed, however large rushCount is.
            return _db.Inventory.Consumables.GetItemCount(item) > 0;
        }
        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // Exactly one item is consumed no matter how many charges are added.
            _db.Inventory.Consumables.ReduceItemCount(this.item, 1);

            if (!_reApply)
            {
                aldetor.tracking.TrackingUtility.TrackItemSpent("Use", this.item, 1d);
            }

            // The charges are added to the existing count, and listeners are notified on every
            // application, including replays.
            _db.ShipData.boosts.BountyRushCount += this.rushCount;
            BountyRushContext.Instance.NotifyChanged();
        }
        public override void Draw() { }
    }
}
