using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using aldetor.config;
using aldetor.tracking;
using aldetor.transaction.db;

namespace aldetor.ui
{
  /// <summary>
  /// Pooled promotion banner that sells a permanent boost, chosen by Type, plus any energy included
  /// in the item.
  /// </summary>
  public class PermanentBoostPack : MonoBehaviour, IPoolingAware, IPromotionBannerUI
  {
    public PremiumShopItemConfig PremiumItem;
    public PermanentPremiumBoostType Type;
    public TutorialAwareButton BuyButton;
    public Text Price;
    public IScreen PurchaseFailed;
    public Prefetchable LoadingSpinner;
    public Sprite RewardImage;
    public Prefetchable RewardParticle;

    private PromotionManager.PromotionState promoState;
    private PromotionConfig promo;
    private GameObject loadingSpinner;

    public event Action Closed;

    private void OnDestroy()
    {
      // Destroying the object runs the same unsubscribe as releasing it, so the singleton managers
      // do not keep references to a destroyed object.
      onObjectReleased(null);
    }

    #region IPoolingAware implementation

    public void onObjectReleased(GameObject _releasedObject)
    {
      PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
      PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
      PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

      BuyButton.Clicked -= onBuyButton;
    }

    /// <summary>
    /// Called when the object is taken from the pool; each Reset adds the click handler again, so a
    /// release has to come before the next Reset.
    /// </summary>
    public void Reset()
    {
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

    private void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
    {
      if (_premiumShopItemConfig.Id == PremiumItem.Id)
      {
        Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
        LoadingCanvas.Instance.FadeOut(0.2f);

        PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
        PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

        PremiumRewardScreen.Config premiumRewardConfig = ShopHelper.Instance.CreateRewardConfig();

        // Only the reward that matches Type is added; any other type adds no boost reward.
        if(Type == PermanentPremiumBoostType.CreditsDoubler)
        {
          premiumRewardConfig.SetPermanentCredits2x(delegate
          {
            BoostManager.Instance.NotifyUpdatedBoosts();
          });
        }

        if(Type == PermanentPremiumBoostType.DamageDoubler)
        {
          premiumRewardConfig.SetPermanentDamage2x(delegate
          {
            BoostManager.Instance.NotifyUpdatedBoosts();
          });
        }

        if (Type == PermanentPremiumBoostType.ChristmasEPDoubler2017)
        {
          premiumRewardConfig.SetPermanenChristmasEP2x(RewardImage, RewardParticle, delegate
          {
            BoostManager.Instance.NotifyUpdatedBoosts();
          });
        }

        // Only event and daily energy entries are shown as rewards, and their callbacks notify no
        // manager.
        var energyEntries = _premiumShopItemConfig.GetEnergy();

        for (int i = 0; i < energyEntries.Count; i++)
        {
          if (energyEntries[i].Type == InventoryEnergy.EnergyTypes.EventEnergy)
          {
            premiumRewardConfig.SetEventEnergy(energyEntries[i].Amount, delegate
            {
            });
          }

          if (energyEntries[i].Type == InventoryEnergy.EnergyTypes.DailyEnergy)
          {
            premiumRewardConfig.SetDailyEnergy(energyEntries[i].Amount, delegate
            {
            });
          }
        }

        // promo is set only by SetPromotionState, so that call must come before a purchase can
        // succeed.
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

      // Requires a non-null state, because PromotionId is read without a null check.
      promo = PromotionManager.Instance.GetById(promoState.PromotionId);
    }
  }
}
