using aldetor.config;
using aldetor.tracking;
using aldetor.transaction;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using TransactionDBManager = aldetor.transaction.TransactionDBManager;

namespace aldetor.ui
{
  /// <summary>
  /// Shop panel for a single premium item bought at most once; it shows a loading spinner until the
  /// store is ready and switches to a sold-out group once the wallet records a purchase.
  /// </summary>
  public class OneTimePremiumPack : MenuSubUI
  {
    [Header("Tracking")]
    public bool TrackEvents;
    public string TrackingName;

    public PremiumShopItemConfig PremiumItem;
    public PromotionConfig Promo;
    public bool CloseAfterPurchase;

    public TutorialAwareButton BuyButton;

    public Text Timer;

    public Text PriceLabel;

    public IScreen PurchaseFailed;

    public Prefetchable LoadingSpinner;

    public GameObject SoldOutGroup;
    public GameObject BuyableGroup;

    private GameObject loadingSpinner;
  #region MonoBehaviour API

    public override void onShow()
    {
      // The view is recorded as a transaction every time the panel is shown, whatever TrackEvents
      // is set to.
      var trackTrans = new CustomTrackingTransaction("view_" + TrackingName, 1.0f);
      TransactionDBManager.Instance.ApplyTransaction(trackTrans);

      if (TrackEvents)
      {
        TrackingUtility.TrackEvent("view_" + TrackingName);
      }

      // init ui
      if (!PremiumShopManager.Instance.IsInitialized)
      {
        // The store may still be starting, so a pooled spinner sits on the buy button and the
        // button stays disabled until StoreInitialized fires.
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

      // watch button
      BuyButton.Clicked += onBuyButton;
    }

    public override void onHide()
    {
      // Unsubscribing here keeps a hidden panel from reacting when the store finishes initializing
      // or when the button is clicked later.
      PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
      BuyButton.Clicked -= onBuyButton;
    }
  #endregion

  #region private

    private void onStoreInitialized()
    {
      // The handler removes itself so a second initialization notice cannot refresh this panel
      // again.
      PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

      updateProductData();
    }

    private void updateTimer()
    {
      if (Promo != null)
      {
        var promoState = PromotionManager.Instance.GetPromotionState(Promo.Id);
        if (promoState != null)
        {
          // Time left can be negative once the promotion end has passed; the countdown string gets
          // that value unchanged.
          var timeLeft = promoState.End.Subtract(DateTime.UtcNow);

          if (Timer != null)
          {
            Timer.text = util.GameUtil.DoubleToCountdownString(timeLeft.TotalSeconds);
          }
        }
      }
    }

    private void updateProductData()
    {
      updateTimer();

      var product = PremiumShopManager.Instance.GetStoreProduct(PremiumItem);
      if (product != null)
      {
        // If the store has no product for this item, the button stays disabled and the spinner
        // stays in place.
        PriceLabel.text = product.metadata.localizedPriceString;
        BuyButton.Button.interactable = true;

        // destroy loading spinner when the actual buy button becomes available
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
  #endregion

  #region Events

    private void onBuyButton(TutorialAwareButton _btn)
    {
      Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Shop);
      LoadingCanvas.Instance.FadeIn(0.2f);

      // The purchase handlers are attached only for the length of one purchase and are removed
      // again on success or failure.
      PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
      PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;

      PremiumShopManager.Instance.Purchase(PremiumItem);
    }

    private void onPurchaseFailed(PurchaseFailureReason _purchaseFailureReason)
    {
      Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
      LoadingCanvas.Instance.FadeOut(0.2f);

      PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
      PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

      // create config and show screen with close callback
      var failConfig = new PurchaseFailedScreen.Config();

      failConfig.Reason = _purchaseFailureReason;
      failConfig.CloseCallback = delegate
      {
        ScreenController.UiFxOverlayInstance.PopScreen();
      };

      ScreenController.UiFxOverlayInstance.PushScreen(PurchaseFailed, failConfig);
    }

    private void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
    {
      // Purchase events come from a shared manager, so results for other items are ignored and the
      // handlers stay attached for this item's result.
      if (_premiumShopItemConfig.Id == PremiumItem.Id)
      {
        if (TrackEvents)
        {
          var Context = new System.Collections.Generic.Dictionary<string, object>();

          Context.Add("origin", TrackingContext.Instance.GetContext(TrackingContext.TrackingContextType.Banner));

          TrackingUtility.TrackEvent("purchase_" + TrackingName, Context);
          TrackingUtility.TrackEvent("purchase_" + TrackingName + "_sector", null, GameProgressManager.Instance.HighestSector);
        }

        {
          // This purchase transaction is recorded whether or not TrackEvents is set, just like the
          // view transaction.
          var trackTrans = new CustomTrackingTransaction("purchased_" + TrackingName, 1.0f);
          TransactionDBManager.Instance.ApplyTransaction(trackTrans);
        }

        Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
        LoadingCanvas.Instance.FadeOut(0.2f);

        PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
        PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

        PremiumRewardScreen.Config premiumRewardConfig = ShopHelper.Instance.CreateRewardConfig();

        // Each reward is paired with a callback that notifies the related manager, so wallet,
        // inventory and ship counts refresh when the reward screen shows them.
        premiumRewardConfig.SetCrystals(PremiumItem.GetCrystals(), delegate
        {
          WalletManager.Instance.NotifyCrystalsIncreased(PremiumItem.GetCrystals());
        });
        {
          var items = PremiumItem.GetItems();
          for (int i = 0; i < items.Count; ++i)
          {
            premiumRewardConfig.SetItem(items[i].Type, items[i].Amount, delegate
            {
              WalletManager.Instance.NotifyInventoryChanged();
            });
          }
        }
        var parts = PremiumItem.GetShipParts();
        for (int i = 0; i < parts.Count; ++i)
        {
          premiumRewardConfig.SetShipPart(parts[i].ShipPart, parts[i].Amount, delegate
          {
            ShipManager.Instance.NotifyShipFragmentsChanged();
          });
        }


        ShopHelper.Instance.ShowPremiumPurchasedFX(premiumRewardConfig, delegate
        {
          if (CloseAfterPurchase)
          {
            NotifyClosed();
          }
        });

      }
    }

    private void Update()
    {
      // Sold-out state is checked every frame against the purchase count, so the groups switch
      // right after a purchase with no extra event.
      bool isSoldOut = WalletManager.Instance.GetPremiumPurchaseCount(PremiumItem) > 0;

      if (SoldOutGroup != null)
      {
        SoldOutGroup.SetActive(isSoldOut);
      }

      BuyableGroup.SetActive(!isSoldOut);

      updateTimer();
    }
  #endregion
  }
}
