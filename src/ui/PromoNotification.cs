using System;
using aldetor.config;
using aldetor.savegame;
using aldetor.brabemex;
using aldetor.statistics;
using aldetor.tracking;
using aldetor.util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace aldetor.ui
{
  /// <summary>
  /// Promotion pop-up that fades in and out through the CanvasGroup alpha and opens either the
  /// promo shop or a full-screen banner.
  /// </summary>
  [RequireComponent(typeof(CanvasGroup))]
  public class PromoNotification : MonoBehaviour, IPoolingAware, IPromotionBannerUI
  {
    [Header("Tracking")]
    public bool TrackEvents;
    public string TrackingName;

    public enum Target
    {
      PromoScreen,
      FullScreen
    };

    public enum State
    {
      Off,
      FadeIn,
      Visible,
      FadeOut
    };


    [Header("UI")]
    public Target TargetType;
    public Text Timer;
    public Button Button;

    private PromotionManager.PromotionState promoState;
    private PromotionConfig promo;
    private CanvasGroup canvasGroup;
    private State state = State.Off;

    private ValueEasing alphaEasing;

    public event Action Closed;

    public State FadeState
    {
      get
      {
        return state;
      }
    }
    #region MonoBehaviour API

    private void Awake()
    {
      canvasGroup = GetComponent<CanvasGroup>();
    }

    #endregion

    #region IPoolingAware implementation

    public void onObjectReleased(GameObject _releasedObject)
    {
      // This removes every listener on the button, including any not added by this class.
      Button.onClick.RemoveAllListeners();
    }

    public void Reset()
    {
      updateTimer();

      Button.onClick.AddListener(onBuyButton);

      // A reused object always starts hidden and fully transparent; FadeIn has to be called to
      // show it.
      canvasGroup.alpha = 0f;
      state = State.Off;
      gameObject.SetActive(false);
    }

    public void FadeIn()
    {
      float alpha = canvasGroup.alpha;
      state = State.FadeIn;
      // The fade starts from the current alpha, so a fade that interrupts another carries on
      // smoothly instead of jumping. Both directions take 0.2 seconds.
      alphaEasing = new ValueEasing(alpha, 1f, 0.2f, aldetor.util.SplineEasing.QuadOut);
      gameObject.SetActive(true);
    }

    public void FadeOut()
    {
      float alpha = canvasGroup.alpha;
      state = State.FadeOut;
      alphaEasing = new ValueEasing(alpha, 0f, 0.2f, aldetor.util.SplineEasing.QuadOut);
    }
    #endregion

    #region Events

    private void onBuyButton()
    {
      if (TrackEvents)
      {
        TrackingUtility.TrackEvent("clicked_promo_" + TrackingName);
      }


      // Sets the banner origin that OneTimePremiumPack reads when it tracks a purchase.
      TrackingContext.Instance.SetContext(TrackingContext.TrackingContextType.Banner, "ingameButton");

      if (TutorialManager.Instance.IsButtonAllowed("PromoNotification"))
      {
        if (TargetType == Target.PromoScreen)
        {
          ShopHelper.Instance.OpenPromoShop();
        }
        else
        {
          // close callback
          TeamScreen.Config config = new TeamScreen.Config();
          config.CloseCallback = delegate
          {

            ShopStatistics.Instance.CloseContext();
            // A priority save and push happen only when the last open shop context closes and at
            // least one purchase was made.
            if(ShopStatistics.Instance.ContextCount == 0 
                && ShopStatistics.Instance.Purchases.Count > 0)
            {
              SaveGameManager.Instance.NotifyPrioritySave();
              BrabeMexSavegameService.Instance.NotifyPriotiyPush();
            }

            ScreenController.MenuInstance.PopScreen(delegate
            {
              TimeManager.Instance.HandleMenuScreenPopEvent();
            });
          };

          ScreenController.MenuInstance.PushScreen(promo.FullscreenBannerReference, config);
          // Game time is eased to zero while the full-screen banner is open; the pop callback
          // hands control back to TimeManager.
          TimeManager.Instance.FadeTimeFactor(0f, 0.3f, SplineEasing.CubicOut);
        }
      }
    }
    #endregion

    #region private

    private void updateTimer()
    {
      if (promoState != null)
      {
        var timeLeft = promoState.End.Subtract(DateTime.UtcNow);

        if (Timer != null)
        {
          Timer.text = util.GameUtil.DoubleToCountdownString(timeLeft.TotalSeconds);
        }
      }
    }

    #endregion

    // IPromotionBannerUI
    public void SetPromotionState(PromotionManager.PromotionState _state)
    {
      promoState = _state;

      promo = PromotionManager.Instance.GetById(promoState.PromotionId);

      updateTimer();
    }

    private void Update()
    {
      if (alphaEasing != null)
      {
        alphaEasing.Increase(Time.deltaTime);
        canvasGroup.alpha = alphaEasing.Current;

        if (alphaEasing.EndReached)
        {
          alphaEasing = null;

          if (state == State.FadeIn)
          {
            state = State.Visible;
          }
          else if (state == State.FadeOut)
          {
            state = State.Off;
            // The object is switched off only when a fade-out completes, so Update stops until
            // FadeIn switches it on again.
            gameObject.SetActive(false);
          }
        }
      }

      updateTimer();
    }
  }
}
