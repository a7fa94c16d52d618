/*
 * Plain data asset for a single shop item: what it grants and how many, its price in a currency, a
 * tracking id and a free-gift flag.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Shop Item")]
    public class ShopItemConfig : ScriptableObject
    {
        public enum ShopItemType
        {
            MedKit,
            IdleCreditHour,
            MissileStorm,
            Diamond
        }
        public ShopItemType ItemType;
        public int ItemAmount;

        public WalletManager.Currency Currency;
        public int CurrencyAmount;

        public string TrackingId;
        public bool IsFreeGift;
    }
}
