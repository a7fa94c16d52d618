using System;

namespace aldetor
{
    /// <summary>
    /// Lazily created singleton around IronSource rewarded video. One ad plays at a time. Rewarded
    /// is shared by all placements and carries the placement of the rewarded ad; the ShowAd
    /// callback tells whether the ad was watched to the end (false when it was closed early or
    /// could not be shown).
    /// </summary>
    public class IronSrcHelper
    {
        private static IronSrcHelper instance;

        public static IronSrcHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IronSrcHelper();
                }
                return instance;
            }
        }

        public event Action<string> Rewarded;

        private bool isWatching;
        private bool rewarded;
        private Action<bool> showCallback;

        public IronSrcHelper()
        {
            IronSourceEvents.onRewardedVideoAdRewardedEvent += onAdRewarded;
            IronSourceEvents.onRewardedVideoAdClosedEvent += onAdClosed;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += onAdShowFailed;
        }

        /// <summary>
        /// True from ShowAd until the ad is closed or fails to show.
        /// </summary>
        public bool IsWatching
        {
            get { return isWatching; }
        }

        public bool IsAdAvailable(string _placement)
        {
            return IronSource.Agent.isRewardedVideoAvailable();
        }

        /// <summary>
        /// While another ad is playing the call is refused and the callback gets false at once.
        /// </summary>
        public void ShowAd(string _placement, Action<bool> _callback)
        {
            if (isWatching)
            {
                if (_callback != null)
                {
                    _callback(false);
                }
                return;
            }

            isWatching = true;
            rewarded = false;
            showCallback = _callback;

            IronSource.Agent.showRewardedVideo(_placement);
        }

        private void onAdRewarded(IronSourcePlacement _placement)
        {
            rewarded = true;

            if (Rewarded != null)
            {
                Rewarded(_placement.getPlacementName());
            }
        }

        private void onAdClosed()
        {
            finishAd(rewarded);
        }

        private void onAdShowFailed(string _error)
        {
            finishAd(false);
        }

        /// <summary>
        /// IsWatching is cleared and the callback dropped before it runs, so the callback may show
        /// the next ad.
        /// </summary>
        private void finishAd(bool _completed)
        {
            isWatching = false;

            var cb = showCallback;
            showCallback = null;
            if (cb != null)
            {
                cb(_completed);
            }
        }
    }
}
