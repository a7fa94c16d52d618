/*
 * Consumes a consumable item, or nothing when an ad was watched, to start a doubled
 * machine-gun-damage temporary boost. It first shortens existing temporary boosts by the elapsed
 * time, then adds the new boost duration. The transaction round-trips through binary and JSON, but
 * withEvents is not stored, so a rebuilt copy raises no notifications.
 */
using aldetor.config;
using aldetor.tracking;
using UnityEngine;

namespace aldetor.transaction
{
    public class UseDoubleMGDamageItemTransaction : TransactionV1
    {
        private WalletManager.ConsumableItemType item;
        private double timeToAdd;
        private double elapsedTime;

        /// <summary>
        /// When true, no item is needed or consumed; the boost is granted anyway.
        /// </summary>
        private bool adWatched;

        /// <summary>
        /// Not serialized, so it stays false on copies read from a stream or JSON.
        /// </summary>
        private bool withEvents;
        
        public UseDoubleMGDamageItemTransaction ()
        {
        }

        public UseDoubleMGDamageItemTransaction(WalletManager.ConsumableItemType _type, double _timeToAdd, bool _adWatched, double _timeElapsed, bool _withEvents = false)
        {
            item = _type;
            timeToAdd = _timeToAdd;
            elapsedTime = _timeElapsed;
            adWatched = _adWatched;
            withEvents = _withEvents;
        }

        public override int DBIncrement
        {
            get { return 1; }
        }

        /// <summary>
        /// Field order here must match Deserialize; the base fields come first.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write((int) item);
            _stream.Write(timeToAdd);
            _stream.Write(elapsedTime);
            _stream.Write(adWatched);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            item = (WalletManager.ConsumableItemType) _stream.ReadInt();
            timeToAdd = _stream.ReadDouble();
            elapsedTime = _stream.ReadDouble();
            adWatched = _stream.ReadBool();

        }

        public override string ToJson()
        {
            return JsonUtility.ToJson(new json(this)
            {
                it = (int) item,
                ta = timeToAdd,
                et = elapsedTime,
                ad = adWatched
            });
        }

        /// <summary>
        /// The base fromJson(json) restores the shared transaction fields before the fields below
        /// are copied from the short JSON names.
        /// </summary>
        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            item = (WalletManager.ConsumableItemType) json.it;
            timeToAdd = json.ta;
            elapsedTime = json.et;
            adWatched = json.ad;
            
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
            if (adWatched)
                return true;
            
            // Without an ad, at least one of the item must be in the inventory.
            return _db.Inventory.Consumables.GetItemCount(item) > 0;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
           if (!adWatched)
           {
               _db.Inventory.Consumables.ReduceItemCount(item, 1);
               // Tracking is skipped on reapply, so a replayed transaction is not reported twice.
               if (!_reApply)
                   TrackingUtility.TrackItemSpent("Use", item, 1);
           }

           // Elapsed time is subtracted from existing boosts before the new one is added, so the
           // new duration is not shortened by it.
           _db.ShipData.boosts.ReduceTemporaryBoostTime(elapsedTime);
            _db.ShipData.boosts.AddTemporaryBoost(BoostManager.TemporaryBoostType.MGDamage_x2, timeToAdd);
            
            
            if (withEvents)
            {
                WalletManager.Instance.NotifyInventoryChanged();
                BoostManager.Instance.NotifyUpdatedBoosts();
            }

        }

        public override void Draw()
        {
        }

        public new class json : TransactionV1Json
        {
            public int it;
            public double ta;
            public double et;
            public bool ad;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
