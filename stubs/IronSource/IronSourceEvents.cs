// Stand-in for the IronSource ads SDK's rewarded video events. The stand-in raises them only from a test's
// StandInFinishAd, or when a show fails.
using System;

public static class IronSourceEvents
{
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<string> onRewardedVideoAdShowFailedEvent;

    internal static void RaiseRewarded(IronSourcePlacement placement)
    {
        if (onRewardedVideoAdRewardedEvent != null)
        {
            onRewardedVideoAdRewardedEvent(placement);
        }
    }

    internal static void RaiseClosed()
    {
        if (onRewardedVideoAdClosedEvent != null)
        {
            onRewardedVideoAdClosedEvent();
        }
    }

    internal static void RaiseShowFailed(string error)
    {
        if (onRewardedVideoAdShowFailedEvent != null)
        {
            onRewardedVideoAdShowFailedEvent(error);
        }
    }
}
