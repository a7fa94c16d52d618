/*
 * Adds extra time to a research category's timer and charges for it by an ad, a currency amount or
 * a consumable item amount. The constructor sets category and extra, and one of the Set...Cost
 * methods then picks the cost type; if none is called, costType stays at its default, Ad.
 * CheckPreConditions tests the stored cost against the inventory, and Apply deducts it before
 * calling AddExtra, reporting the spending only on a first application. All six fields go through
 * the stream and JSON in the same order.
 */
using UnityEngine;

using aldetor.transaction;
using aldetor.tracking;

namespace aldetor.transaction
{
    public class SpeedupResearchTransaction : TransactionV1
    {
        /// <summary>
        /// Stored as an int in the stream and tested in both cost switches; Ad being 0 makes it the
        /// value of an unset field.
        /// </summary>
        public enum CostType
        {
            Ad = 0,
            Currency,
            Item,
        }
        private string category;
        private float extra;
        private CostType costType;
        /// <summary>
        /// currency and itemType are both written unconditionally, so the stream layout is fixed
        /// whatever the cost type; only the one matching costType is used by the checks.
        /// </summary>
        private WalletManager.Currency currency;
        private WalletManager.ConsumableItemType itemType;
        private double costAmount;

        public SpeedupResearchTransaction() : base() { }

        public SpeedupResearchTransaction(string _category, float _extra) {
            category = _category;
            extra = _extra;
        }

        public void SetAdWatched() {
            costType = CostType.Ad;
        }

        public void SetCurrencyCost(WalletManager.Currency _currency, double _amount) {
            costType = CostType.Currency;
            currency = _currency;
            costAmount = _amount;
        }

        /// <summary>
        /// The float amount is widened into the shared double costAmount.
        /// </summary>
        public void SetItemCost(WalletManager.ConsumableItemType _type, float _amount) {
            costType = CostType.Item;
            itemType = _type;
            costAmount = _amount;
        }


        /// <summary>
        /// Returns the amount of operations that this transaction adds to the DB
        /// </summary>
        public override int DBIncrement {
            get {
                return 1;
            }
        }

        /// <summary>
        /// For serializing and desirializing the transaction
        /// </summary>
        public override void Serialize(DataStream _stream) {
            base.Serialize(_stream);
            _stream.Write(category);
            _stream.Write(extra);
            _stream.Write((int)costType);
            _stream.Write((int)currency);
            _stream.Write((int)itemType);
            _stream.Write(costAmount);
        }

        public override void Deserialize(DataStream _stream) {
            base.Deserialize(_stream);
            category = _stream.ReadString();
            extra = _stream.ReadFloat();
            costType = (CostType)_stream.ReadInt();
            currency = (WalletManager.Currency)_stream.ReadInt();
            itemType = (WalletManager.ConsumableItemType)_stream.ReadInt();
            costAmount = _stream.ReadDouble();
        }

        /// <summary>
        /// Converts this transaction to and from JSON
        /// </summary>

        public class json : TransactionV1Json {
            public string ca;
            public float ex;
            public CostType ct;
            public WalletManager.Currency cu;
            public WalletManager.ConsumableItemType it;
            public double co;
            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
        public override string ToJson() {
            json data = new json(this);
            data.ca = category;
            data.ex = extra;
            data.ct = costType;
            data.cu = currency;
            data.it = itemType;
            data.co = costAmount;
            return JsonUtility.ToJson(data);
        }

        public override void fromJson(string _json) {
            json data = JsonUtility.FromJson<json>(_json);
            fromJson(data);
            category = data.ca;
            extra = data.ex;
            costType = data.ct;
            currency = data.cu;
            itemType = data.it;
            costAmount = data.co;
        }

        /// <summary>
        /// Merge another transaction into this one
        /// </summary>
        public override bool CanBeMerged(TransactionV1 _other) {
            return false;
        }

        public override void Merge(TransactionV1 _other) { }

        /// <summary>
        /// Validate whether this transaction can be run on the current session
        /// </summary>
        public override bool CheckPreConditions(TransactionDB _db) {
            // Among currencies only Crystals is checked; any other currency leaves the inner
            // switch and reaches the final false, so the transaction is refused.
            switch (costType) {
                case CostType.Currency: {
                        switch (currency) {
                            case WalletManager.Currency.Crystals:
                                return _db.Inventory.Currencies.Crystals >= costAmount;
                        }
                    }
                    break;
                case CostType.Item: {
                        // Compares against the full double, so a cost of 3 with 2 items held
                        // fails.
                        return _db.Inventory.Consumables.GetItemCount(itemType) >= costAmount;
                    }
                case CostType.Ad: {
                        return true;
                    }
            }
            
            // Reached for a non-Crystals currency or a costType value outside the enum.
            return false;
        }

        /// <summary>
        /// Apply all aspects of this transaction to the DB
        /// </summary>
        public override void Apply(TransactionDB _db, bool _reapply) {
            // Cost
            switch (costType) {
                // An Ad cost has no case here, so it only extends the timer below.
                case CostType.Currency: {
                        switch (currency) {
                            case WalletManager.Currency.Crystals: {
                                    _db.Inventory.Currencies.Crystals -= costAmount;
                                    // On reapply the deduction still happens so the rebuilt state
                                    // matches, but tracking and the wallet notification are
                                    // skipped so they are not sent twice.
                                    if (!_reapply) {
                                        TrackingUtility.TrackCrystalsSpent("Research_Speedup", costAmount);
                                        WalletManager.Instance.NotifyCrystalsDecreased();
                                    }
                                }
                                break;
                        }
                    }
                    break;
                case CostType.Item: {
                        // The cast drops any fraction, so an amount of 2.5 removes 2 items.
                        _db.Inventory.Consumables.ReduceItemCount(itemType, (int)costAmount);
                        if (!_reapply) {
                            TrackingUtility.TrackItemSpent("Research_Speedup", itemType, costAmount);
                            WalletManager.Instance.NotifyInventoryChanged();
                        }
                    }
                    break;
            }

            // Set the timer
            _db.Statistics.timers.AddExtra(category, extra);
        }

        public override void Draw() { }
    }
}
