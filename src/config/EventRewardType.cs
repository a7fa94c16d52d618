/*
 * Event reward kinds: currency, items, an unlocked ship part, ship parts.
 */
using UnityEngine;

namespace aldetor.config
{
    public enum EventRewardType
    {
        Currency = 0,
        Items = 1,
        UnlockedShipPart = 2,
        ShipParts = 3
    }
}
