/*
 * A pooled row in the premium shop that shows a crystal amount and a store price, and raises
 * PurchaseClicked when bought. If the store is not ready, Reset shows a pooled loading spinner,
 * disables the button and waits for StoreInitialized. Otherwise it fills in the price at once.
 * Promotion updates refill the price. When a promotion swaps the item for another with an
 * Original, a new and an old price are shown instead of the plain price. onObjectReleased and
 * OnDestroy both drop the manager subscriptions.
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace aldetor.ui
{
    public class PremiumShopEntryUI : MonoBehaviour, IPoolingAware
    {
        public Prefetchable LoadingSpinner;
        public PremiumShopItemConfig PremiumShopItem;
        public Button PurchaseButton;
        public Text CrytsalLabel;
        public Text PriceLabel;

        public GameObject DiscountGroup;
        public Text DiscountNewPrice;
        public Text DiscountOldPrice;

        /// <summary>
        /// Spinner taken from the pool while waiting for the store; it is returned once a store
        /// product is found.
        /// </summary>
        private GameObject loadingSpinner;

        /// <summary>
        /// Receives the config after promotion exchange, not the raw PremiumShopItem, so the
        /// discounted product is the one bought.
        /// </summary>
        public event Action<PremiumShopItemConfig> PurchaseClicked;

        public void onObjectReleased(GameObject _releasedObject)
        {
            PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
            PurchaseButton.onClick.RemoveAllListeners();

            PromotionManager.Instance.PromotionsUpdated -= onPromotionsUpdated;
        }

        private void OnDestroy()
        {
            PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
            PromotionManager.Instance.PromotionsUpdated -= onPromotionsUpdated;
        }

        public void Reset()
        {
            // The crystal label always shows PremiumShopItem's own count, even when a promotion
            // exchanges the item.
            CrytsalLabel.text = PremiumShopItem.Crystals.ToString();

            if (!PremiumShopManager.Instance.IsInitialized)
            {
                // add loading
                loadingSpinner = PooledObjectManager.Instance.GetObject(LoadingSpinner);
                loadingSpinner.transform.SetParent(PurchaseButton.transform, false);
                loadingSpinner.transform.localPosition = Vector3.zero;

                PurchaseButton.interactable = false;

                PremiumShopManager.Instance.StoreInitialized += onStoreInitialized;
            }
            else
            {
                updateProductData();
            }

            PurchaseButton.onClick.AddListener(onPurchaseButton);

            // Subscribed in both branches, so a promotion change before the store is ready calls
            // updateProductData; with no product it only keeps the button disabled.
            PromotionManager.Instance.PromotionsUpdated += onPromotionsUpdated;
        }

        private void onPromotionsUpdated()
        {
            updateProductData();
        }

        private void onPurchaseButton()
        {
            if (PurchaseClicked != null)
            {
                PremiumShopItemConfig exchanged = PromotionManager.Instance.IsExchanged(PremiumShopItem);
                PurchaseClicked(exchanged);
            }
        }

        private void updateProductData()
        {
            PremiumShopItemConfig exchanged = PromotionManager.Instance.IsExchanged(PremiumShopItem);
            Product storeProduct = PremiumShopManager.Instance.GetStoreProduct(exchanged);
            if (storeProduct != null)
            {
                // A non-null Original marks a promotional swap: the new price comes from the
                // exchanged product and the old price from the unswapped PremiumShopItem.
                if (exchanged.Original != null)
                {
                    // old price ui
                    DiscountNewPrice.text = storeProduct.metadata.localizedPriceString;

                    Product originalProduct = PremiumShopManager.Instance.GetStoreProduct(PremiumShopItem);
                    DiscountOldPrice.text = originalProduct.metadata.localizedPriceString;

                    DiscountGroup.SetActive(true);
                    PriceLabel.gameObject.SetActive(false);
                }
                else
                {
                    PriceLabel.text = storeProduct.metadata.localizedPriceString;
                    DiscountGroup.SetActive(false);
                    PriceLabel.gameObject.SetActive(true);
                }

                PurchaseButton.interactable = true;
                // The spinner is released only once a product is found; a missing product leaves
                // it and disables the button.
                if(loadingSpinner != null)
                {
                    PooledObjectManager.Instance.ReleaseObject(loadingSpinner);
                    loadingSpinner = null;
                }
            }
            else
            {
                PurchaseButton.interactable = false;
            }
        }

        private void onStoreInitialized()
        {
            // Unsubscribes first so the handler runs once, whether the store is ready later or a
            // release happens afterwards.
            PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

            updateProductData();
        }
    }
}
