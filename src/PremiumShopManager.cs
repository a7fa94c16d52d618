/*
 * Connects the premium shop configs to Unity IAP and turns completed purchases into game
 * transactions. InitCo registers every shop item as a consumable with its per-store ids and starts
 * UnityPurchasing. The store answers later through the IStoreListener callbacks, and OnInitialized
 * stores the controller that Purchase and GetStoreProduct need. ProcessPurchase builds a
 * transaction from the purchased item's config and applies it. It reports success only once the
 * shop statistics hold the transaction id. The nested classes are JsonUtility targets for parsing
 * Amazon receipts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Purchasing;
using aldetor.config;

namespace aldetor
{
    public class PremiumShopManager : IStoreListener {

		/// <summary>
		/// JsonUtility fills fields whose names match the JSON keys, so these field names have to
		/// match the receipt format.
		/// </summary>
		[Serializable]
		public class AmazonStoreReceiptData
		{
			public AmazonStoreReceiptData() { }

			public string Store;
			public string TransactionID;
			public string Payload;
		}

		[Serializable]
		public class AmazonStorePayloadData
		{
			public AmazonStorePayloadData() { }

			public string receiptId;
			public string userId;
			public bool isSandbox;
		}

		private static PremiumShopManager instance;

        private IStoreController storeController;
        private IExtensionProvider extensionProvider;

        private InitializationFailureReason initFailedReason;

        private PremiumShopManager()
        {
        }

        public static PremiumShopManager Instance
        {
            get
            {
                if (instance == null)
                {
					instance = new PremiumShopManager();
                }
                return instance;
            }
        }

        public event Action StoreInitialized;
        public event Action<PremiumShopItemConfig> PurchaseSucceeded;
        public event Action<PurchaseFailureReason> PurchaseFailed;

        /// <summary>
        /// Becomes true only after the store calls OnInitialized. It stays false after
        /// OnInitializeFailed.
        /// </summary>
        public bool IsInitialized
        {
            get { return storeController != null; }
        }

        /// <summary>
        /// Reads PremiumShopConfigManager.ShopItems, so that manager's InitCo must have finished
        /// first.
        /// </summary>
        public IEnumerator InitCo()
        {
            ReadOnlyCollection<PremiumShopItemConfig> shopItems = PremiumShopConfigManager.Instance.ShopItems;

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			for (int i = 0; i < shopItems.Count; i++)
			{
				var item = shopItems[i];  
				builder.AddProduct(item.Id, ProductType.Consumable, new IDs
                {
                    { item.GooleId, "GooglePlay" }, { item.AppleId, "AppleAppStore" }, { item.AmazonId, "AmazonApps" },
                });
			}
			// Initialization is asynchronous: this coroutine waits only one frame and returns
			// before the store has answered.
			UnityPurchasing.Initialize(this, builder);

			yield return new WaitForEndOfFrame();
        }
        
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("Store not initialized: " + error);
        }

		/// <summary>
		/// Returns null and logs when the JSON can't be parsed.
		/// </summary>
		public AmazonStoreReceiptData DecodeRecipt(string _data)
		{
			try
			{
				AmazonStoreReceiptData receiptData = JsonUtility.FromJson<AmazonStoreReceiptData>(_data);
				return receiptData;
			}
			catch (Exception)
			{
				Debug.Log("Error while decoding Receipt.");
			}
			return null;
		} 

		/// <summary>
		/// Returns the payload's isSandbox flag only when both the receipt and its payload parse
		/// and userId is present. In every other case it returns true.
		/// </summary>
		public bool IsAmazonSandboxReceipt(string _data)
		{
			AmazonStoreReceiptData receiptData = DecodeRecipt(_data);
			if (receiptData != null)
			{
				try {
					AmazonStorePayloadData payloadData = JsonUtility.FromJson<AmazonStorePayloadData>(receiptData.Payload);
					if (payloadData != null && payloadData.userId != null)
					{
						return payloadData.isSandbox;
					}
				}
				catch (Exception)
				{
					Debug.Log("Error while decoding Receipt payload.");
				}
				
			}
			return true;
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
			// The product id registered in InitCo is the shop item's Id, so it maps back to the
			// config.
			string productId = e.purchasedProduct.definition.id;
            
			aldetor.transaction.PremiumPurchaseTransaction_v5.AppStoreId appStore = aldetor.transaction.PremiumPurchaseTransaction_v5.AppStoreId.Editor;
			aldetor.config.PremiumShopItemConfig shopItemConfig = null;

			// determine shop item
			shopItemConfig = PremiumShopConfigManager.Instance.GetPremiumShopItemById(productId);
			appStore = aldetor.transaction.PremiumPurchaseTransaction_v5.AppStoreId.GooglePlay;

			aldetor.transaction.PremiumPurchaseTransaction_v5 purchaseTransaction = new aldetor.transaction.PremiumPurchaseTransaction_v5(
				appStore, 
				shopItemConfig.Id,
                e.purchasedProduct.definition.storeSpecificId, 
				e.purchasedProduct.transactionID,
                e.purchasedProduct.receipt, 
				DateTime.Now);

			purchaseTransaction.AddCrystals(shopItemConfig.GetCrystals());
			// The localized price is stored in hundredths as an int truncated from a float. For
			// example, 2.50 becomes 250.
			purchaseTransaction.SetCurrency(e.purchasedProduct.metadata.isoCurrencyCode, (int)((float)e.purchasedProduct.metadata.localizedPrice * 100f));
			
			foreach (ItemListEntry item in shopItemConfig.GetItems())
			{
				purchaseTransaction.AddItenm(item.Type, (int)item.Amount);
			}

			foreach (var shipPart in shopItemConfig.GetShipParts())
			{
				purchaseTransaction.AddFragments(shipPart.ShipPart.Id, shipPart.Amount);
			}

			foreach (var energy in shopItemConfig.GetEnergy())
			{
				purchaseTransaction.AddEnergy(energy.Type, energy.Amount);
			}

			if (shopItemConfig.IsDarkMatterPackage())
			{
				// The dark matter amount is computed by BoostManager from the package's upgrade
				// count.
				double upgradeCount = BoostManager.Instance.GetDarkMatterAmountForPackages(shopItemConfig.GetDarkMatterUpgradeCount());
				purchaseTransaction.AddDarkMatter(upgradeCount);
			}

			if (shopItemConfig.GetPremiumBoostType() != PermanentPremiumBoostType.None)
			{
				purchaseTransaction.SetPremiumBoost(shopItemConfig.GetPremiumBoostType());
			}

			aldetor.transaction.TransactionDBManager.Instance.ApplyTransaction(purchaseTransaction);

			PromotionManager.Instance.CheckActivePromotion();

            // Completes the purchase only once the applied transaction's id shows up in the shop
            // statistics. Otherwise the purchase stays pending with the store.
            if (aldetor.transaction.TransactionDBManager.Instance.Statistics.shop.HasTransactionId(e.purchasedProduct.transactionID))
            {
                Debug.Log("Completed!");

				// PurchaseSucceeded is raised only on the Complete path, with the config looked up
				// again by product id.
				if (PurchaseSucceeded != null)
                {
					PremiumShopItemConfig shopConfig = PremiumShopConfigManager.Instance.GetPremiumShopItemById(productId);
                    PurchaseSucceeded(shopConfig);
                }
                return PurchaseProcessingResult.Complete;
            } else
            {
                Debug.Log("Pending!");
                return PurchaseProcessingResult.Pending;
            }
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.Log("purchase failed! " + p);

            if (PurchaseFailed != null)
            {
                PurchaseFailed(p);
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            extensionProvider = extensions;

            if (StoreInitialized != null)
            {
                StoreInitialized();
            }
        }

        /// <summary>
        /// Returns null before initialization or when the store has no product with the item's Id.
        /// </summary>
        public Product GetStoreProduct(PremiumShopItemConfig _premiumShopEntry)
        {
            if (storeController != null && storeController.products != null)
            {
                Product p = storeController.products.WithID(_premiumShopEntry.Id);
                if (p != null)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Needs the store to be initialized, since storeController is used without a check. An
        /// unknown product is silently ignored.
        /// </summary>
        public void Purchase(PremiumShopItemConfig _premiumShopEntry)
        {
            Product p = storeController.products.WithID(_premiumShopEntry.Id);
            if (p != null)
            {
				storeController.InitiatePurchase(p, "blubber");
            }
        }
	}
}
