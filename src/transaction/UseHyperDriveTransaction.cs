/*
 * Spends one consumable item to start a HyperDrive temporary boost. It first reduces existing
 * temporary boosts by the elapsed time, then adds timeToAdd for the new boost. It serializes the
 * item, duration and elapsed time to binary and JSON; withEvents is not stored, so a copy read
 * back never raises notifications.
 */
using aldetor.config;
using aldetor.tracking;
using UnityEngine;

namespace aldetor.transaction
{
    public class UseHyperDriveTransaction : TransactionV1
    {
        private WalletManager.ConsumableItemType item;
        private double timeToAdd;

        private double elapsedTime;

        private bool withEvents;
        
        public UseHyperDriveTransaction()
        {
        }
        
        public UseHyperDriveTransaction(WalletManager.ConsumableItemType _type, double _timeToAdd, double _timeElapsed, bool _withEvents = false)
        {
            item = _type;
            timeToAdd = _timeToAdd;
            elapsedTime = _timeElapsed;
            withEvents = _withEvents;
        }
        public override int DBIncrement
        {
            get { return 1; }
        }

        /// <summary>
        /// Must write in the same order Deserialize reads, after the base fields.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write((int) item);
            _stream.Write(timeToAdd);
            _stream.Write(elapsedTime);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            item = (WalletManager.ConsumableItemType) _stream.ReadInt();
            timeToAdd = _stream.ReadDouble();
            elapsedTime = _stream.ReadDouble();
        }

        public override string ToJson()
        {
            return JsonUtility.ToJson(new json(this)
            {
                it = (int) item,
                et = elapsedTime,
                ta = timeToAdd
            });
        }

        /// <summary>
        /// The base fromJson(json) fills the shared transaction fields; the short JSON names it, et
        /// and ta map to item, elapsedTime and timeToAdd.
        /// </summary>
        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            item = (WalletManager.ConsumableItemType) json.it;
            elapsedTime = json.et;
            timeToAdd = json.ta;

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
            // Requires at least one of the item. Unlike the MG damage transaction, there is no ad
            // path here.
            return _db.Inventory.Consumables.GetItemCount(item) > 0;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            _db.Inventory.Consumables.ReduceItemCount(item, 1);
            // No tracking event on reapply, so replays are not counted again.
            if (!_reApply)
                TrackingUtility.TrackItemSpent("Use", item, 1);

            // Existing boosts lose elapsedTime first; only then is the new HyperDrive time added.
            _db.ShipData.boosts.ReduceTemporaryBoostTime(elapsedTime);
            _db.ShipData.boosts.AddTemporaryBoost(BoostManager.TemporaryBoostType.HyperDrive, timeToAdd);
            
            // Notifications go out only for the instance created with withEvents set.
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
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
