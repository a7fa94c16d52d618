/*
 * A single reward line that swaps a ship-part reward for advanced ship tokens once the player
 * already holds the part's maximum fragments.
 */
using System;
using aldetor.transaction.db;
using UnityEngine;
namespace aldetor.config
{
    [Serializable]
    public class EventRewardEntry
    {
        public EventRewardType Type;
        public WalletManager.Currency Currency;
        public WalletManager.ConsumableItemType ItemType;
        public double Amount;

        public ShipPartConfig ShipPart;
        public int Tier;
        public EventRewardEntry GetExchangedEntry(ShipData _shipData)
        {
            if(Type == EventRewardType.ShipParts)
            {
                int currentAmount = _shipData.fragments.GetCount(ShipPart.Id);
                int maxFragments = ShipPart.Modifier.MaxFragments;

                if(maxFragments <= currentAmount)
                {
                    EventRewardEntry ret = new EventRewardEntry();
                    ret.Type = EventRewardType.Items;
                    ret.ItemType = WalletManager.ConsumableItemType.ShipToken_Advanced;
                    // Amount is divided by three, floored and kept within 1 to 3: Amount 10 gives
                    // 3, Amount 2 gives 1, Amount 30 gives 3.
                    ret.Amount = Math.Min(3, Math.Max(1, Mathf.FloorToInt((float)Amount/3)));
                    return ret;
                }
            }
            // Any other type, or a part still below its maximum, returns this same entry
            // unchanged.
            return this;
        }
    }
}
