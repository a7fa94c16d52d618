/*
 * Loads the premium shop item configs once through InitCo and finds items by internal id or by
 * store product id. Each lookup scans the array and returns the first match or null. All lookups
 * and ShopItems need InitCo to have finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using aldetor.config;

namespace aldetor
{
    public class PremiumShopConfigManager
    {
        private static PremiumShopConfigManager instance;

        private PremiumShopItemConfig[] shopItems;

        public PremiumShopConfigManager()
        {

        }

        public static PremiumShopConfigManager Instance
        {
            get {
                if (instance == null)
                {
                    instance = new PremiumShopConfigManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Wraps the array in a new read-only view on each call. The ReadOnlyCollection constructor
        /// throws if the array is still null.
        /// </summary>
        public ReadOnlyCollection<PremiumShopItemConfig> ShopItems
        {
            get { return new ReadOnlyCollection<PremiumShopItemConfig>(shopItems); }
        }

        public IEnumerator InitCo()
        {
            AsyncConfigLoader<PremiumShopItemConfig> configLoader = new AsyncConfigLoader<PremiumShopItemConfig>();
            yield return configLoader.LoadCo();
            shopItems = configLoader.Data;
            yield return new WaitForEndOfFrame();
        }

        public PremiumShopItemConfig GetPremiumShopItemById(string _pid)
        {
            for (int i = 0; i < shopItems.Length; i++)
            {
                if (shopItems[i].Id == _pid)
                {
                    return shopItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Compares against GooleId, the same field that PremiumShopManager registers as the
        /// GooglePlay product id.
        /// </summary>
        public PremiumShopItemConfig GetByGoogleProductId(string _googleId)
        {
            for (int i = 0; i < shopItems.Length; i++)
            {
                if (shopItems[i].GooleId == _googleId)
                {
                    return shopItems[i];
                }
            }
            return null;
        }

        public PremiumShopItemConfig GetByAppleProductId(string _appleId)
        {
            for (int i = 0; i < shopItems.Length; i++)
            {
                if (shopItems[i].AppleId == _appleId)
                {
                    return shopItems[i];
                }
            }
            return null;
        }
    }
}
