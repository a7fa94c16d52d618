using System;
using aldetor.tracking;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace aldetor.ui
{
  /// <summary>
  /// Pooled starter-pack banner that shows the crystal, hyper-drive and repair-kit amounts from the
  /// item config and runs its purchase.
  /// </summary>
  public class StarterPack : MonoBehaviour, IPoolingAware, IPromotionBannerUI
  {
    public aldetor.config.PremiumShopItemConfig PremiumItem;
    public IScreen PurchaseFailed;
    public Prefetchable LoadingSpinner;

    public LocalizableText CrystalAmount;
    public LocalizableText MissileStormAmount;
    public LocalizableText RepairKitAmount;

    public TutorialAwareButton BuyButton;

    public Text Price;

    private PromotionManager.PromotionState promoState;
    private aldetor.config.PromotionConfig promo;
    private GameObject loadingSpinner;

    public event Action Closed;

    #region IPoolingAware implementation

    public void onObjectReleased(GameObject _releasedObject)
    {
      PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
      PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
      PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

      BuyButton.Clicked -= onBuyButton;
    }

    private void OnDestroy()
    {
      PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
      PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
      PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

      BuyButton.Clicked -= onBuyButton;
    }

    public void Reset()
    {
      CrystalAmount.SetText(util.GameUtil.DoubleToFormatedString(PremiumItem.GetCrystals(), false));
      // This label shows the HyperDrive_120sec amount, not a missile item.
      MissileStormAmount.SetText(
        util.GameUtil.DoubleToFormatedString(
          PremiumItem.GetAmount(WalletManager.ConsumableItemType.HyperDrive_120sec), false
        ));
      RepairKitAmount.SetText(
        util.GameUtil.DoubleToFormatedString(
          PremiumItem.GetAmount(WalletManager.ConsumableItemType.RepairKit), false
        ));

      // init ui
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

      // watch button
      BuyButton.Clicked += onBuyButton;
    }

    #endregion

    #region Events

    private void onBuyButton(TutorialAwareButton _btn)
    {
      Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Shop);
      LoadingCanvas.Instance.FadeIn(0.2f);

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

      ShopHelper.Instance.ShowPurchaseFailed(_purchaseFailureReason);
    }

    private void onPurchaseSucceeded(aldetor.config.PremiumShopItemConfig _premiumShopItemConfig)
    {
      if (_premiumShopItemConfig.Id == PremiumItem.Id)
      {
        Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
        LoadingCanvas.Instance.FadeOut(0.2f);

        PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
        PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

        var premiumRewardConfig = ShopHelper.Instance.CreateRewardConfig();

        premiumRewardConfig.SetCrystals(_premiumShopItemConfig.GetCrystals(), delegate
        {
          WalletManager.Instance.NotifyCrystalsIncreased(_premiumShopItemConfig.GetCrystals());
        });
        var items = _premiumShopItemConfig.GetItems();
        for (int i = 0; i < items.Count; ++i)
        {
          var item = items[i];
          premiumRewardConfig.SetItem(item.Type, item.Amount, delegate
          {
            WalletManager.Instance.NotifyInventoryChanged();
          });
        }

        // promo comes from SetPromotionState, which has to run before any purchase completes.
        TrackingUtility.TrackPromoPurchase(promo.name);
        ShopHelper.Instance.ShowPremiumPurchasedFX(premiumRewardConfig, delegate
        {
          if (Closed != null)
          {
            Closed();
          }
        });
      }
    }

    #endregion

    private void updateProductData()
    {
      var product = PremiumShopManager.Instance.GetStoreProduct(PremiumItem);
      if (product != null)
      {
        Price.text = product.metadata.localizedPriceString;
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

    private void onStoreInitialized()
    {
      PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;

      updateProductData();
    }

    // IPromotionBannerUI
    public void SetPromotionState(PromotionManager.PromotionState _state)
    {
      promoState = _state;
      promo = PromotionManager.Instance.GetById(promoState.PromotionId);
    }
  }
}
