/*
 * Activates the Credits_x2 temporary boost for a given time, paid either with one consumable item
 * or with a watched ad. Before the new time is added, the stored elapsed time is taken off the
 * temporary boost time already held. Entries are never merged. The withEvents flag is not written
 * by Serialize or ToJson, so replayed instances send no notifications.
 */
using System;
using UnityEngine;

namespace aldetor.transaction
{
    public class UseDoubleCreditsItemTransaction : TransactionV1
    {
        /// <summary>
        /// it is the item type, ta is timeToAdd, et is elapsedTime and ad is adWatched.
        /// </summary>
        public class json : TransactionV1Json
        {
            public int it;
            public double ta;
            public double et;
            public bool ad;

            public json(TransactionV1 _transaction) : base(_transaction)
            {

            }
        }

        private WalletManager.ConsumableItemType item;
        private double timeToAdd;
        /// <summary>
        /// Time subtracted from the existing temporary boosts when the transaction is applied.
        /// </summary>
        private double elapsedTime;
        private bool adWatched;
        private bool withEvents;

        public override int DBIncrement => 1;

        public UseDoubleCreditsItemTransaction() { }
        public UseDoubleCreditsItemTransaction(WalletManager.ConsumableItemType _type, double _timeToAdd, bool _adWatched, double _timeElapsed, bool _withEvents = false)
        {
            this.item = _type;
            this.timeToAdd = _timeToAdd;
            this.elapsedTime = _timeElapsed;
            this.adWatched = _adWatched;
            this.withEvents = _withEvents;
        }

        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            // Binary layout: item int, timeToAdd double, elapsedTime double, adWatched bool;
            // Deserialize reads the same order.
            _stream.Write((Int32)this.item);
            _stream.Write(this.timeToAdd);
            _stream.Write(this.elapsedTime);
            _stream.Write(this.adWatched);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            this.item = (WalletManager.ConsumableItemType)_stream.ReadInt();
            this.timeToAdd = _stream.ReadDouble();
            this.elapsedTime = _stream.ReadDouble();
            this.adWatched = _stream.ReadBool();
        }

        public override string ToJson()
        {
            var json = new json(this);

            json.it = (Int32)this.item;
            json.ta = this.timeToAdd;
            json.et = this.elapsedTime;
            json.ad = this.adWatched;

            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            var json = JsonUtility.FromJson<json>(_json);

            base.fromJson(json);

            this.item = (WalletManager.ConsumableItemType)json.it;
            this.timeToAdd = json.ta;
            this.elapsedTime = json.et;
            this.adWatched = json.ad;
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
            // A watched ad stands in for the item, so the inventory count is not checked.
            if( this.adWatched)
            {
                return true;
            }

            return _db.Inventory.Consumables.GetItemCount(this.item) > 0;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            // An item is consumed and tracked only when no ad was watched; tracking also waits for
            // the first application.
            if( !this.adWatched)
            {
                _db.Inventory.Consumables.ReduceItemCount(this.item, 1);

                if (!_reApply)
                {
                    aldetor.tracking.TrackingUtility.TrackItemSpent("Use", this.item, 1d);
                }
            }

            // The reduction runs before the new Credits_x2 time is added, so the elapsed time is
            // not taken from the new boost.
            _db.ShipData.boosts.ReduceTemporaryBoostTime(this.elapsedTime);

            _db.ShipData.boosts.AddTemporaryBoost(BoostManager.TemporaryBoostType.Credits_x2, this.timeToAdd);

            // UI listeners are told about both the inventory change and the boost change, but only
            // when the instance was built with _withEvents true.
            if (this.withEvents)
            {
                WalletManager.Instance.NotifyInventoryChanged();
                BoostManager.Instance.NotifyUpdatedBoosts();
            }
        }

        public override void Draw()
        {
        }
    }
}
