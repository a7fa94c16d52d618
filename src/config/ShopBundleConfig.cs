/*
 * Describes a purchasable bundle: its price, a list of shop items with amounts, and when it is
 * offered. Two static tables connect the data: one groups item types into categories and the other
 * turns each item type into a wallet consumable. GetItems uses both to return the bundle's content
 * for one category. IsActive and TimeLeft take their answers from the linked event or specific
 * timing, depending on Timing. The nested json class copies the bundle into a plain shape with
 * enums stored as integers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Shop Item Bundle")]
    public class ShopBundleConfig : ScriptableObject
    {
        /// <summary>
        /// Numbers are explicit, and the json form stores enum values as integers, so changing a
        /// number changes what stored values mean.
        /// </summary>
        public enum ShopItemCategories
        {
            Credits_x2 = 0,
            MG_Damage_x2 = 1,
            HyperDrive = 2,
            TimeWarp = 3,
            RepairKit = 4,
            BountyRush = 5,
            Scrap = 6,
            ShipToken_Advanced = 7,
            ShipToken_Ultimate = 8,
            Regular_EP_Doubler = 9,
        }
        /// <summary>
        /// Each category may contain several item types, such as the 4h and 12h Credits_x2 items.
        /// GetItems indexes this table directly, so every category needs an entry here.
        /// </summary>
        private static Dictionary<ShopItemCategories, List<ShopItemType>> shopItemCategoryLUT = new Dictionary<ShopItemCategories, List<ShopItemType>>()
        {
            { ShopItemCategories.Credits_x2, new List<ShopItemType>() { ShopItemType.Credits_x2_4h, ShopItemType.Credits_x2_12h } },
            { ShopItemCategories.MG_Damage_x2, new List<ShopItemType>() { ShopItemType.MG_Damage_x2_4h, ShopItemType.MG_Damage_x2_12h } },
            { ShopItemCategories.HyperDrive, new List<ShopItemType>() { ShopItemType.HyperDrive_150s, ShopItemType.HyperDrive_5min } },
            { ShopItemCategories.TimeWarp, new List<ShopItemType>() { ShopItemType.TimeWarp_4h, ShopItemType.TimeWarp_12h } },
            { ShopItemCategories.RepairKit, new List<ShopItemType>() { ShopItemType.RepairKit } },
            { ShopItemCategories.BountyRush, new List<ShopItemType>() { ShopItemType.BountyRush_5 } },
            { ShopItemCategories.Scrap, new List<ShopItemType>() { ShopItemType.Scrap } },
            { ShopItemCategories.ShipToken_Advanced, new List<ShopItemType>() { ShopItemType.ShipToken_Advanced } },
            { ShopItemCategories.ShipToken_Ultimate, new List<ShopItemType>() { ShopItemType.ShipToken_Ultimate } },
            { ShopItemCategories.Regular_EP_Doubler, new List<ShopItemType>() { ShopItemType.Regular_EP_Doubler } },
        };

        public enum ShopItemType
        {
            Credits_x2_4h = 0,
            Credits_x2_12h = 1,
            MG_Damage_x2_4h = 2,
            MG_Damage_x2_12h = 3,
            HyperDrive_150s = 4,
            HyperDrive_5min = 5,
            BountyRush_5 = 6,
            RepairKit = 7,
            TimeWarp_4h = 8,
            TimeWarp_12h = 9,
            Scrap = 10,
            ShipToken_Advanced = 11,
            ShipToken_Ultimate = 12,
            Regular_EP_Doubler = 13,
        }
        /// <summary>
        /// Maps each shop item type to the consumable credited to the wallet. GetItems indexes this
        /// directly, so every item type in a bundle needs an entry here.
        /// </summary>
        private static Dictionary<ShopItemType, WalletManager.ConsumableItemType> shopItemLUT = new Dictionary<ShopItemType, WalletManager.ConsumableItemType>
        {
            { ShopItemType.Credits_x2_4h, WalletManager.ConsumableItemType.Credits_x2_4h},
            { ShopItemType.Credits_x2_12h, WalletManager.ConsumableItemType.Credits_x2_12h},
            { ShopItemType.MG_Damage_x2_4h, WalletManager.ConsumableItemType.MG_Damage_x2_4h},
            { ShopItemType.MG_Damage_x2_12h, WalletManager.ConsumableItemType.MG_Damage_x2_12h},
            { ShopItemType.HyperDrive_150s, WalletManager.ConsumableItemType.HyperDrive_120sec},
            { ShopItemType.HyperDrive_5min, WalletManager.ConsumableItemType.HyperDrive_4min},
            { ShopItemType.BountyRush_5, WalletManager.ConsumableItemType.BountyRush_x5},
            { ShopItemType.RepairKit, WalletManager.ConsumableItemType.RepairKit},
            { ShopItemType.TimeWarp_4h, WalletManager.ConsumableItemType.TimeWarp_4h},
            { ShopItemType.TimeWarp_12h, WalletManager.ConsumableItemType.TimeWarp_12h},
            { ShopItemType.Scrap, WalletManager.ConsumableItemType.Scrap},
            { ShopItemType.ShipToken_Advanced, WalletManager.ConsumableItemType.ShipToken_Advanced},
            { ShopItemType.ShipToken_Ultimate, WalletManager.ConsumableItemType.ShipToken_Ultimate},
            { ShopItemType.Regular_EP_Doubler, WalletManager.ConsumableItemType.Regular_EP_Doubler},
        };

        [System.Serializable]
        public class Entry
        {
            public ShopItemType Type;
            public double Amount;
        }

        /// <summary>
        /// Returns None for item types that have no entry in the table.
        /// </summary>
        public static WalletManager.ConsumableItemType GetConsumable(ShopItemType _type)
        {
            if(shopItemLUT.ContainsKey(_type))
            {
                return shopItemLUT[_type];
            }
            return WalletManager.ConsumableItemType.None;
        }

        public enum TimingType
        {
            None,
            Event,
            Specific,
            Disabled
        }

        public string TrackingId;

        public TimingType Timing;
        public EventConfig Event;
        public CFDateTiming SpecificTiming;

        public WalletManager.Currency Currency;
        public double Amount;

        public List<Entry> Items = new List<Entry>();

        /// <summary>
        /// Disabled is always inactive. Event and Specific follow their linked object and count as
        /// inactive when it is null. None counts as always active.
        /// </summary>
        public bool IsActive(System.DateTime _now)
        {
            if (Timing == TimingType.Disabled) return false;
            if (Timing == TimingType.Event)
            {
                if (Event != null) return Event.IsActive;
                return false;
            }
            if (Timing == TimingType.Specific)
            {
                if (SpecificTiming != null) return SpecificTiming.IsActive;
                return false;
            }

            return true;
        }

        /// <summary>
        /// True for the two timing kinds that have an end. Untimed bundles report a zero TimeLeft.
        /// </summary>
        public bool IsTimed
        {
            get
            {
                return Timing == TimingType.Event || Timing == TimingType.Specific;
            }
        }

        public System.TimeSpan TimeLeft
        {
            get
            {
                if (Timing == TimingType.Event)
                {
                    if (Event != null) return Event.TimeLeft;
                    return System.TimeSpan.Zero;
                }
                if (Timing == TimingType.Specific)
                {
                    if (SpecificTiming != null) return SpecificTiming.TimeLeft;
                    return System.TimeSpan.Zero;
                }
                return System.TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Returns the consumable and amount for each entry whose type belongs to the category, in
        /// list order. _count adds each amount cut down to an int, so amounts of 2.7 and 1.5 give a
        /// count of 3.
        /// </summary>
        public List<KeyValuePair<WalletManager.ConsumableItemType, double>> GetItems(ShopItemCategories _category, out int _count)
        {
            _count = 0;
            List<KeyValuePair<WalletManager.ConsumableItemType, double>> items = new List<KeyValuePair<WalletManager.ConsumableItemType, double>>();
            for (int i = 0; i < Items.Count; ++i)
            {
                var item = Items[i];
                if (shopItemCategoryLUT[_category].Contains(item.Type))
                {
                    items.Add(new KeyValuePair<WalletManager.ConsumableItemType, double>(shopItemLUT[item.Type], item.Amount));
                    _count += (int)item.Amount;
                }
            }
            return items;
        }

        /// <summary>
        /// Each call builds a new snapshot, so later changes to the asset do not reach it.
        /// </summary>
        public json GetJson()
        {
            return new json(this);
        }

        [System.Serializable]
        public class json
        {
            [System.Serializable]
            public class Entry
            {
                public int type;
                public double amount;
            }

            /// <summary>
            /// Filled with the same TrackingId value as trackingId.
            /// </summary>
            public string aldetor_content_id;
            public string trackingId;
            public int currency;
            public double amount;

            public List<Entry> Items = new List<Entry>();

            /// <summary>
            /// Copies price and currency, then turns each entry into a type number and amount pair
            /// in the same order as Items.
            /// </summary>
            public json(ShopBundleConfig _obj)
            {
                aldetor_content_id = _obj.TrackingId;
                trackingId = _obj.TrackingId;
                currency = (int)_obj.Currency;
                amount = _obj.Amount;
                for (int i = 0; i < _obj.Items.Count; ++i)
                {
                    var item = _obj.Items[i];
                    var entry = new json.Entry();
                    entry.type = (int)item.Type;
                    entry.amount = item.Amount;
                    Items.Add(entry);
                }
            }
        }
    }

}
