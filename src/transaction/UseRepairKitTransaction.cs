/*
 * Uses a repair kit paid either with one RepairKit item or with a crystal cost. The constructor
 * chosen sets the mode: with no cost the item is used, with a cost crystals are spent. Apply
 * deducts the matching resource, updates statistics and tracking, and raises the wallet
 * notification for that mode.
 */
using aldetor.tracking;
using UnityEngine;

namespace aldetor.transaction
{
    public class UseRepairKitTransaction : TransactionV1
    {
        /// <summary>
        /// True pays with a RepairKit item; false pays the cost in crystals.
        /// </summary>
        private bool withItem;
        private double cost;
        /// <summary>
        /// Not part of Serialize or JSON, so deserialized copies do not notify.
        /// </summary>
        private bool withEvents;
        public UseRepairKitTransaction()
        {
        }

        public UseRepairKitTransaction(bool _withEvents = false)
        {
            withItem = true;
            cost = 0;
            withEvents = _withEvents;
        }

        public UseRepairKitTransaction(double _cost, bool _withEvents = false)
        {
            withItem = false;
            cost = _cost;
            withEvents = _withEvents;
        }
        public override int DBIncrement
        {
            get { return 1; }
        }

        /// <summary>
        /// The bool is written before the double; Deserialize must keep that order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);
            _stream.Write(withItem);
            _stream.Write(cost);
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);
            withItem = _stream.ReadBool();
            cost = _stream.ReadDouble();
        }

        public override string ToJson()
        {
            return JsonUtility.ToJson(new json(this)
            {
                wi = withItem,
                co = cost
            });
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);
            withItem = json.wi;
            cost = json.co;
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
             // Item mode needs at least one RepairKit; crystal mode needs a balance of at least
             // cost, so a cost equal to the balance is allowed.
             if (withItem)
                 return _db.Inventory.Consumables.GetItemCount(WalletManager.ConsumableItemType.RepairKit) > 0;
             else
                 return _db.Inventory.Currencies.Crystals >= cost;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            if (withItem)
            {
                _db.Inventory.Consumables.ReduceItemCount(WalletManager.ConsumableItemType.RepairKit, 1);
                if (!_reApply)
                    TrackingUtility.TrackItemSpent("Use", WalletManager.ConsumableItemType.RepairKit, 1);

                // Only item uses are counted in the consumables usage statistic.
                _db.Statistics.consumables.addUsedItem(WalletManager.ConsumableItemType.RepairKit, 1);
                if (withEvents)
                    WalletManager.Instance.NotifyInventoryChanged();
            }
            else
            {
                _db.Inventory.Currencies.Crystals -= cost;
                // The ulong cast drops any fraction, so a cost of 12.7 adds 12 to CrystalsSpent
                // while 12.7 is taken from the balance.
                _db.Statistics.shop.CrystalsSpent+=(ulong)cost;
                if (!_reApply)
                    TrackingUtility.TrackCrystalsSpent("Boss_RepairKit", cost);
                
                if (withEvents)
                    WalletManager.Instance.NotifyCrystalsDecreased();
            }
        }

        public override void Draw()
        {
        }
        
        public new class json : TransactionV1Json
        {
            public bool wi;
            public double co;
            public json(TransactionV1 _transaction) : base(_transaction)
            {
            }
        }
    }
}
