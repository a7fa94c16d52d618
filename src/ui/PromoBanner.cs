using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;

namespace aldetor.ui
{
  /// <summary>
  /// Banner that only shows the countdown until its promotion ends; the timer refreshes every
  /// frame.
  /// </summary>
  public class PromoBanner : MonoBehaviour, IPoolingAware, IPromotionBannerUI
  {
    public Text Timer;

    private PromotionManager.PromotionState promoState;
    private PromotionConfig promo;

    public event Action Closed;

    #region IPoolingAware implementation

    public void onObjectReleased(GameObject _releasedObject)
    {
    }

    public void Reset()
    {
      updateTimer();
    }

    private void updateTimer()
    {
      // Before SetPromotionState runs there is no end time, so the text stays as it was.
      if (promoState != null)
      {
        var timeLeft = promoState.End.Subtract(DateTime.UtcNow);
        Timer.text = util.GameUtil.DoubleToCountdownString(timeLeft.TotalSeconds);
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
      updateTimer();
    }
  }
}
