/*
 * Defines a premium shop item: product ids for each store, a crystal amount, dark matter settings,
 * a premium boost type, and lists of items, energy and ship parts. Every getter goes through
 * getReplacement, which returns the ShopItem of the first active EventReplacement, or this item
 * when none is active. Callers therefore see different contents while a replacement is active.
 */
using System.Collections.Generic;
using aldetor.balancing;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Premium Shop Item" )]
    public class PremiumShopItemConfig : ScriptableObject
    {
        public string Id;

        public string GooleId;
        public string AppleId;
        public string AmazonId;

        public PremiumShopItemConfig Original;
        public double Crystals;
        public bool DarkMatterPackage;
        public int DarkMatterUpgradeCount;
        public PermanentPremiumBoostType PremiumBoostType;
        public List<ItemListEntry> Items = new List<ItemListEntry>();
        public List<EnergyListEntry> Energy = new List<EnergyListEntry>();

        public List<ShipPartListEntry> ShipParts = new List<ShipPartListEntry>();
        public List<EventReplacement> Replacements = new List<EventReplacement>();

        private PremiumShopItemConfig getReplacement()
        {
            // List order decides priority: the first active replacement wins even when later ones
            // are active too. Only one level is followed, because the replacement item's own
            // Replacements are never consulted.
            for (var i = 0; i < Replacements.Count; i++)
            {
                if (Replacements[i].IsActive)
                {
                    return Replacements[i].ShopItem;
                }
            }
            
            return this;
        }

        public double GetCrystals()
        {
            return getReplacement().Crystals;
        }

        public bool IsDarkMatterPackage()
        {
            return getReplacement().DarkMatterPackage;
        }

        public int GetDarkMatterUpgradeCount()
        {
            return getReplacement().DarkMatterUpgradeCount;
        }

        public PermanentPremiumBoostType GetPremiumBoostType()
        {
            return getReplacement().PremiumBoostType;
        }

        public double GetAmount( WalletManager.ConsumableItemType _type )
        {
            // Reads the item list of the replacement and returns the Amount of the first entry of
            // the matching type, so duplicate types are not summed; a type that is not listed
            // gives 0.
            var items = GetItems();
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i].Type == _type)
                {
                    return items[i].Amount;
                }
            }

            return 0;
        }

        public List<ItemListEntry> GetItems()
        {
            return getReplacement().Items;
        }

        public List<ShipPartListEntry> GetShipParts()
        {
            return getReplacement().ShipParts;
        }

        public List<EnergyListEntry> GetEnergy()
        {
            return getReplacement().Energy;
        }
    }
}
