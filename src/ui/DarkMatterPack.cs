/*
 * Promotion banner that sells a premium item granting dark matter and runs the store purchase from
 * its buy button. Reset shows the dark matter amount for the item's upgrade count. It then fills
 * in the store price, or, while the store is still initializing, shows a pooled spinner and waits
 * for StoreInitialized. A buy click switches the lifecycle to the shop state, fades the loading
 * canvas in and listens for purchase results. On a matching success it shows the reward effect and
 * then raises Closed so the host can close.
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
	public class DarkMatterPack : MonoBehaviour, IPoolingAware, IPromotionBannerUI
	{
		public PremiumShopItemConfig PremiumItem = null;

		public IScreen PurchaseFailed = null;

		public Prefetchable LoadingSpinner = null;

		public LocalizableText DarkMatterAmount = null;
		public LocalizableText DarkMatterPackageCount = null;

		public Text Timer = null;

		public TutorialAwareButton BuyButton = null;
		public Text Price = null;

		public event Action Closed = null;

		private PromotionManager.PromotionState promoState = null;
		private PromotionConfig promo = null;
		private GameObject loadingSpinner = null;

		/// <summary>
		/// Recomputed in Reset and on every boost update. The reward delegate reads this field when
		/// it is invoked, not when the purchase completes.
		/// </summary>
		private double dmAmount;

		public void onObjectReleased(GameObject _releasedObject)
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

			BuyButton.Clicked -= onBuyButton;

			BoostManager.Instance.BoostsUpdated -= onBoostsChanged;

			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;

			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}

		void OnDestroy()
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

			BuyButton.Clicked -= onBuyButton;

			BoostManager.Instance.BoostsUpdated -= onBoostsChanged;

			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;

			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}

		public void Reset()
		{
			dmAmount = BoostManager.Instance.GetDarkMatterAmountForPackages(PremiumItem.DarkMatterUpgradeCount);

			DarkMatterAmount.SetText(GameUtil.DoubleToFormatedString(dmAmount, false));

			DarkMatterPackageCount.SetText(PremiumItem.DarkMatterUpgradeCount);

			// Without an initialized store there is no price yet. The button stays disabled under
			// the spinner until onStoreInitialized calls updateProductData.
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

			BoostManager.Instance.BoostsUpdated += onBoostsChanged;
		}

		void onBoostsChanged()
		{
			dmAmount = BoostManager.Instance.GetDarkMatterAmountForPackages(PremiumItem.DarkMatterUpgradeCount);

			DarkMatterAmount.SetText(GameUtil.DoubleToFormatedString(dmAmount, false));

			DarkMatterPackageCount.SetText(PremiumItem.DarkMatterUpgradeCount);
		}

		void onBuyButton(TutorialAwareButton _btn)
		{
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Shop);

			LoadingCanvas.Instance.FadeIn(0.2f, null);

			// Purchase listeners are attached only while a purchase is pending; a failure or a
			// matching success removes both of them.
			PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;
	
			PremiumShopManager.Instance.Purchase(PremiumItem);
		}

		void onPurchaseFailed(PurchaseFailureReason _purchaseFailureReason)
		{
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

			// The failure screen is pushed on the effect overlay, and its close callback pops it
			// again.
			ScreenController.UiFxOverlayInstance.PushScreen(PurchaseFailed, purchaseFailedConfig);
		}

		void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
		{
			// Success is raised for any premium item, so other ids are ignored and the listeners
			// stay attached.
			if (_premiumShopItemConfig.Id == PremiumItem.Id)
			{
				Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
				LoadingCanvas.Instance.FadeOut(0.2f, null);

				PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
				PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

				PremiumRewardScreen.Config config = ShopHelper.Instance.CreateRewardConfig();

				config.SetDarkMatter(dmAmount, delegate
				{
					WalletManager.Instance.NotifyDarkMatterIncreased(dmAmount);
				});

				// promo comes from SetPromotionState, which must have run before a purchase can
				// succeed here.
				TrackingUtility.TrackPromoPurchase(promo.name);

				// Closed is raised only after the purchase effect completes, so the host closes
				// the banner's screen afterwards.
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
			Product product = PremiumShopManager.Instance.GetStoreProduct(PremiumItem);
			// A null product keeps the button disabled and leaves any spinner in place.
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
		}

		void onStoreInitialized()
		{
			// Unsubscribing first makes this a one-shot handler.
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

			updateProductData();
		}

		public void SetPromotionState(PromotionManager.PromotionState _state)
		{
			promoState = _state;
			promo = PromotionManager.Instance.GetById(promoState.PromotionId);
		}
	}
}
