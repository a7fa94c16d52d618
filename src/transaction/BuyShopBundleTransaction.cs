/*
 * Buys a shop bundle described by config.ShopBundleConfig: it charges the bundle price in credits,
 * crystals or dark matter and adds the bundle's consumable items to the inventory. The constructor
 * copies the price, tracking id and item amounts from the config, and Apply reads only these
 * copies. CheckPreConditions and Apply branch on the same three currencies. Apply always records
 * the purchase in the shop statistics, and wallet notifications fire only when the instance was
 * created with withEvent set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction
{
    public class BuyShopBundleTransaction : TransactionV1
    {
        /// <summary>
        /// Copied from the bundle's TrackingId. It is used for the purchase statistic and, with the
        /// "Shop_" prefix, as the crystal tracking label.
        /// </summary>
        string shopBundleId;
        WalletManager.Currency costCurrency;
        double costAmount;

        /// <summary>
        /// This flag is not persisted, so restored instances never send wallet notifications.
        /// </summary>
        bool withEvent = false;

        Dictionary<WalletManager.ConsumableItemType, int> items = new Dictionary<WalletManager.ConsumableItemType, int>();

        public BuyShopBundleTransaction()
        {
        }

        public BuyShopBundleTransaction(config.ShopBundleConfig _shopBundle, bool _withEvent = false)
        {
            shopBundleId = _shopBundle.TrackingId;
            costCurrency = _shopBundle.Currency;
            costAmount = _shopBundle.Amount;

            foreach (var item in _shopBundle.Items)
            {
                // Config item types with no consumable counterpart map to None and are dropped, so
                // they never reach the inventory.
                var type = config.ShopBundleConfig.GetConsumable(item.Type);
                if (type != WalletManager.ConsumableItemType.None)
                {
                    if (items.ContainsKey(type))
                    {
                        // Amounts are cast to int and summed per type, so two entries of the same
                        // type with 3 and 2 become 5.
                        items[type] += (int)item.Amount;
                    }
                    else
                    {
                        items.Add(type, (int)item.Amount);
                    }
                }
            }

            withEvent = _withEvent;
        }

        public override int DBIncrement => 1;

        /// <summary>
        /// Binary layout: base fields, bundle id, currency as an int, cost, item count, then type
        /// and amount pairs. Deserialize reads in this order.
        /// </summary>
        public override void Serialize(DataStream _stream)
        {
            base.Serialize(_stream);

            _stream.Write(shopBundleId);
            _stream.Write((int)costCurrency);
            _stream.Write(costAmount);

            _stream.Write(items.Count);
            foreach (var item in items)
            {
                _stream.Write((int)item.Key);
                _stream.Write(item.Value);
            }
        }

        public override void Deserialize(DataStream _stream)
        {
            base.Deserialize(_stream);

            shopBundleId = _stream.ReadString();
            costCurrency = (WalletManager.Currency)_stream.ReadInt();
            costAmount = _stream.ReadDouble();

            int itemCount = _stream.ReadInt();
            items.Clear();
            for (var i = 0; i < itemCount; i++)
            {
                WalletManager.ConsumableItemType type = (WalletManager.ConsumableItemType)_stream.ReadInt();
                int value = _stream.ReadInt();
                items.Add(type, value);
            }
        }

        public override string ToJson()
        {
            json json = new json(this);

            json.sid = shopBundleId;
            json.cu = (int)costCurrency;
            json.co = costAmount;

            foreach (var item in items)
            {
                jsonData jd = new jsonData();
                jd.t = (int)item.Key;
                jd.co = item.Value;
                json.it.Add(jd);
            }

            return JsonUtility.ToJson(json);
        }

        public override void fromJson(string _json)
        {
            json json = JsonUtility.FromJson<json>(_json);
            fromJson(json);

            shopBundleId = json.sid;
            costCurrency = (WalletManager.Currency)json.cu;
            costAmount = json.co;

            items.Clear();
            for (var i = 0; i < json.it.Count; i++)
            {
                items.Add((WalletManager.ConsumableItemType)json.it[i].t, json.it[i].co);
            }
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
            if (costCurrency == WalletManager.Currency.Credits)
            {
                return _db.Inventory.Currencies.Credits >= costAmount;
            }

            if (costCurrency == WalletManager.Currency.Crystals)
            {
                return _db.Inventory.Currencies.Crystals >= costAmount;
            }

            if(costCurrency == WalletManager.Currency.DarkMatter)
            {
                return _db.Inventory.Currencies.DarkMatter >= costAmount;
            }

            // Any currency other than these three fails the check.
            return false;
        }

        public override void Apply(TransactionDB _db, bool _reApply)
        {
            if (costCurrency == WalletManager.Currency.Credits)
            {
                _db.Inventory.Currencies.Credits -= costAmount;
            }
            else if (costCurrency == WalletManager.Currency.Crystals)
            {
                _db.Inventory.Currencies.Crystals -= costAmount;
                // Only crystal purchases update the CrystalsSpent statistic. The cost is cast to
                // ulong, which drops any fraction.
                _db.Statistics.shop.CrystalsSpent += (ulong)costAmount;
                if (_reApply == false)
                {
                    tracking.TrackingUtility.TrackCrystalsSpent("Shop_" + shopBundleId, costAmount);
                }
            }
            else if(costCurrency == WalletManager.Currency.DarkMatter)
            {
                _db.Inventory.Currencies.DarkMatter -= costAmount;
            }

            foreach (var item in items)
            {
                _db.Inventory.Consumables.AddItemToInventory(item.Key, item.Value);
                if (_reApply == false)
                {
                    // Items are tracked under the fixed label "Shop_Bundle", not under the bundle
                    // id.
                    tracking.TrackingUtility.TrackItemGiven("Shop_Bundle", item.Key, item.Value);
                }
            }

            // The purchase is recorded on every application, including re-applications, because
            // this call sits outside any _reApply check.
            _db.Statistics.shop.AddBuyedPackage(shopBundleId);

            if (withEvent)
            {
                // The one notification that matches the charged currency is sent, followed by a
                // single inventory notification whatever the currency.
                if (costCurrency == WalletManager.Currency.Credits)
                {
                    WalletManager.Instance.NotifyCreditsDecreased();
                }
                else if (costCurrency == WalletManager.Currency.Crystals)
                {
                    WalletManager.Instance.NotifyCrystalsDecreased();
                }
                else if (costCurrency == WalletManager.Currency.DarkMatter)
                {
                    WalletManager.Instance.NotifyDarkMatterDecreased();
                }

                WalletManager.Instance.NotifyInventoryChanged();
            }
        }

        public override void Draw()
        {
        }

        [System.Serializable]
        public class jsonData
        {
            public int t;
            public int co;
        }

        [System.Serializable]
        public class json : TransactionV1Json
        {
            public string sid;
            public int cu;
            public double co;
            public List<jsonData> it = new List<jsonData>();

            public json(TransactionV1 _transaction) : base(_transaction) { }
        }
    }
}
