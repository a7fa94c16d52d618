/*
 * Promotion banner that sells a discounted crystal pack and shows the undiscounted item's store
 * price beside it. Reset shows the fixed crystal amount from the discounted item and, if needed,
 * waits for store initialization behind a pooled spinner. A buy click purchases the discounted
 * item, with result listeners attached only for that purchase. A matching success shows the reward
 * effect before raising Closed. The original item is only used to look up the old price and is
 * never purchased.
 */
using aldetor.config;
using aldetor.tracking;
using aldetor.util;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class DiscountCrystalPack : MonoBehaviour, IPoolingAware, IPromotionBannerUI
	{
		public PremiumShopItemConfig DiscountedPremiumItem = null;

		public PremiumShopItemConfig OriginalPremiumItem = null;

		public IScreen PurchaseFailed = null;

		public Prefetchable LoadingSpinner = null;

		public LocalizableText CrystalAmount = null;

		public TutorialAwareButton BuyButton = null;
		public Text Price = null;
		public Text OldPrice = null;

		public event Action Closed = null;

		private PromotionManager.PromotionState promoState = null;
		private PromotionConfig promo = null;
		private GameObject loadingSpinner = null;

		public void onObjectReleased(GameObject _releasedObject)
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			BuyButton.Clicked -= onBuyButton;
		
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;

			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}

		void OnDestroy()
		{
			BuyButton.Clicked -= onBuyButton;
		
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}

		public void Reset()
		{
			CrystalAmount.SetText(GameUtil.DoubleToFormatedString(DiscountedPremiumItem.Crystals, false));
		
			// The button is enabled only once the discounted item has a store product.
			if (!PremiumShopManager.Instance.IsInitialized)
			{
				loadingSpinner = PooledObjectManager.Instance.GetObject(LoadingSpinner);
				loadingSpinner.transform.SetParent(BuyButton.transform, false);
				loadingSpinner.transform.localPosition = Vector3.zero;

				BuyButton.Button.interactable = false;

				PremiumShopManager.Instance.StoreInitialized += onStoreInitialized;
			}
			else
			{
				updateProductData();
			}
		
			BuyButton.Clicked += onBuyButton;
		}

		void onBuyButton(TutorialAwareButton _btn)
		{
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Shop);

			LoadingCanvas.Instance.FadeIn(0.2f, null);

			PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;

			// Listeners are attached before Purchase so a result raised during the call is not
			// missed.
			PremiumShopManager.Instance.Purchase(DiscountedPremiumItem);
		}

		void onPurchaseFailed(PurchaseFailureReason _purchaseFailureReason)
		{
			// Restores the level state and hides the loading canvas before pushing the failure
			// screen, whose close callback pops it from the overlay.
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut(0.2f, null);

			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

			PurchaseFailedScreen.Config purchaseFailedConfig = new PurchaseFailedScreen.Config();
			purchaseFailedConfig.Reason = _purchaseFailureReason;
			purchaseFailedConfig.CloseCallback = () =>
			{
				ScreenController.UiFxOverlayInstance.PopScreen(null);
			};

			ScreenController.UiFxOverlayInstance.PushScreen(PurchaseFailed, purchaseFailedConfig);
		}

		void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
		{
			// Only the discounted item's id counts as this banner's purchase; successes for other
			// items leave the listeners attached.
			if (_premiumShopItemConfig.Id == DiscountedPremiumItem.Id)
			{
				Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
				LoadingCanvas.Instance.FadeOut(0.2f, null);

				PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
				PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

				PremiumRewardScreen.Config config = ShopHelper.Instance.CreateRewardConfig();

				// The crystal amount comes straight from the item config, and the wallet is
				// notified only when this delegate is invoked.
				config.SetCrystals(DiscountedPremiumItem.Crystals, delegate
				{
					WalletManager.Instance.NotifyCrystalsIncreased(DiscountedPremiumItem.Crystals);
				});

				// Tracking uses the promotion name resolved in SetPromotionState.
				TrackingUtility.TrackPromoPurchase(promo.name);

				ShopHelper.Instance.ShowPremiumPurchasedFX(config, delegate
				{
					if (Closed != null)
					{
						Closed();
					}
				});
			}
		}

		void updateProductData()
		{
			Product product = PremiumShopManager.Instance.GetStoreProduct(DiscountedPremiumItem);
			if (product != null)
			{
				Price.text = product.metadata.localizedPriceString;
				BuyButton.Button.interactable = true;

				if (loadingSpinner != null)
				{
					PooledObjectManager.Instance.ReleaseObject(loadingSpinner);
					loadingSpinner = null;
				}
			}
			else
			{
				BuyButton.Button.interactable = false;
			}

			// The old price is looked up separately. If the original item has no product, OldPrice
			// keeps whatever text it had.
			Product oldProduct = PremiumShopManager.Instance.GetStoreProduct(OriginalPremiumItem);
			if (oldProduct != null)
			{
				OldPrice.text = oldProduct.metadata.localizedPriceString;
			}
		}

		void onStoreInitialized()
		{
			// Removed first so a later initialization event does not refresh this banner again.
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

			updateProductData();
		}

		public void SetPromotionState(PromotionManager.PromotionState _state)
		{
			// Stores the state and resolves its promotion config, which is used for purchase
			// tracking.
			promoState = _state;

			promo = PromotionManager.Instance.GetById(promoState.PromotionId);
		}
	}
}
