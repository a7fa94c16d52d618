using System;
using aldetor.config;
using aldetor.tracking;
using UnityEngine;

namespace aldetor.ui
{
  public class TimedShopPromo : MonoBehaviour, IPoolingAware, IPromotionBannerUI
  {
    public TutorialAwareButton Button;
    public LocalizableText Timer;
    public CFDateTiming Timing;
    public string Context;

    private PromotionManager.PromotionState state;

    #region MonoBehaviour API

    private void OnDestroy()
    {
      onObjectReleased(null);
    }

    #endregion

    #region IPoolingAware

    public void onObjectReleased(GameObject _releasedObject)
    {
      Button.Clicked -= onButton;
    }

    public void Reset()
    {
      Button.Clicked += onButton;
    }

    #endregion

    public event Action Closed;

    #region Events

    private void onButton(TutorialAwareButton _tutorialAwareButton)
    {
      ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, Context);
    }


    #endregion

    public void SetPromotionState(PromotionManager.PromotionState _state)
    {
      state = _state;
    }

    /// <summary>
    /// Floors the value without padding, so 2.9 days shows as "2".
    /// </summary>
    private string formatSimple(double _val)
    {
      return System.Math.Floor(_val).ToString();
    }

    /// <summary>
    /// Pads with a leading zero below 10, so 7 becomes "07" and 12 stays "12".
    /// </summary>
    private string formatLeading(double _val)
    {
      var floored = System.Math.Floor(_val);
      if (floored < 10)
      {
        return "0" + floored.ToString();
      }
      return "" + floored;
    }

    private void Update()
    {
      if (Timing != null && Timing.IsActive)
      {
        TimeSpan diffTime = Timing.TimeLeft;

        // Days come from TotalDays so they are not capped, while hours, minutes and seconds are
        // the leftover parts after whole days; 1 day 3:05:09 shows as "1", "03", "05", "09".
        var days = formatSimple(diffTime.TotalDays);
        var hours = formatLeading(diffTime.Hours);
        var minutes = formatLeading(diffTime.Minutes);
        var seconds = formatLeading(diffTime.Seconds);

        Timer.SetText(days, hours, minutes, seconds);
      }
    }
  }
}
