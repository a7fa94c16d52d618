// Stand-in for the IronSource ads SDK's ad unit names, passed to IronSource.Agent.init.
public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
}
