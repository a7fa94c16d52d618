// Stand-in for the IronSource ads SDK's entry point (IronSource.Agent): consent, init and rewarded video. There is no ad
// network here: no ad is available unless a test or the person's `ad ready` (Player/Person.cs) sets one, and a shown ad
// ends only when a test or the person's `ad watched` / `ad closed` finishes it, so the stand-in never grants a reward on
// its own.
public class IronSource
{
    private static readonly IronSource agent = new IronSource();

    private bool adAvailable;
    private string showingPlacement;

    private IronSource()
    {
    }

    public static IronSource Agent
    {
        get { return agent; }
    }

    public void setConsent(bool consent)
    {
    }

    public void init(string appKey, params string[] adUnits)
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return adAvailable;
    }

    // Without an available ad, or while another ad is showing, the show fails at once
    // (IronSourceEvents.onRewardedVideoAdShowFailedEvent). Otherwise the ad shows until a test calls StandInFinishAd.
    public void showRewardedVideo(string placementName)
    {
        if (!adAvailable || showingPlacement != null)
        {
            IronSourceEvents.RaiseShowFailed("No ad available");
            return;
        }

        showingPlacement = placementName;
    }

    // Not an IronSource member: whether an ad is ready to show (stays as set; showing an ad does not use it up).
    public void StandInSetAdAvailable(bool available)
    {
        adAvailable = available;
    }

    // Not an IronSource member: the placement of the ad being shown, or null.
    public string StandInShowingPlacement
    {
        get { return showingPlacement; }
    }

    // Not an IronSource member: the player finishes the ad being shown. Watched to the end, the reward event comes
    // first (with the shown placement), then the closed event; otherwise only the closed event. Does nothing when no
    // ad is showing.
    public void StandInFinishAd(bool watchedToEnd)
    {
        if (showingPlacement == null)
        {
            return;
        }

        string placement = showingPlacement;
        showingPlacement = null;
        if (watchedToEnd)
        {
            IronSourceEvents.RaiseRewarded(new IronSourcePlacement(placement));
        }
        IronSourceEvents.RaiseClosed();
    }
}
