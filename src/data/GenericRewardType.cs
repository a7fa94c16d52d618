/*
 * Generic reward kinds: currency, items or an unlocked ship part.
 */
using aldetor.config;
using UnityEngine;

namespace aldetor.data {
    public enum GenericRewardType {
        Currency = 0,
        Items = 1,
        UnlockedShipPart = 2
    }
}
