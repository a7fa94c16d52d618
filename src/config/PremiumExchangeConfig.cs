/*
 * Serializable entries used by premium shop items. EventReplacement decides when another shop item
 * stands in, and the three list entry types give amounts of items, energy and ship parts. IsActive
 * handles three cases: an event's own active flag, a From-To time window in local time or UTC, or
 * a promotion whose state has a start time no later than now.
 */
using System;

namespace aldetor.config
{
    [Serializable]
    public class EventReplacement
    {
        public enum ReplacementType
        {
            Event,
            Timing,
            Promotion
        }

        public ReplacementType Type;

        public EventConfig Event;

        public PromotionConfig Promotion;

        public TimingType TimeZone;
        public CFDateTime From;
        public CFDateTime To;

        public PremiumShopItemConfig ShopItem;

        public bool IsActive
        {
            get
            {
                if ( Type == ReplacementType.Event )
                {
                    // An Event-type replacement needs Event assigned, because it is read here
                    // without a null check.
                    return Event.IsActive;
                }

                if ( Type == ReplacementType.Timing )
                {
                    var time = DateTime.Now;
                    if ( TimeZone == TimingType.UTC )
                    {
                        time = DateTime.UtcNow;
                    }

                    // Both bounds are inclusive, so the replacement is active at exactly From and
                    // at exactly To.
                    return From.GetDateTime().CompareTo( time ) <= 0 && To.GetDateTime().CompareTo( time ) >= 0;
                }

                if ( Type == ReplacementType.Promotion && Promotion != null )
                {
                    var state = PromotionManager.Instance.GetPromotionState( Promotion.Id );
                    var now = DateTime.UtcNow;
                    // Once started, a promotion stays active here, since no end time is checked; a
                    // missing state or a future start gives false.
                    if ( state != null && state.Started.Ticks <= now.Ticks )
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

    [Serializable]
    public class ItemListEntry
    {
        public WalletManager.ConsumableItemType Type;
        public double Amount;
    }

    [Serializable]
    public class EnergyListEntry
    {
        public aldetor.transaction.db.InventoryEnergy.EnergyTypes Type;
        public int Amount;
    }

    [Serializable]
    public class ShipPartListEntry
    {
        public ShipPartConfig ShipPart;
        public int Amount;
    }
}
