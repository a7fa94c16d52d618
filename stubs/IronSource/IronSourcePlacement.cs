// Stand-in for the IronSource ads SDK's placement, handed to the reward event: the placement the ad was shown for.
public class IronSourcePlacement
{
    private readonly string placementName;

    internal IronSourcePlacement(string placementName)
    {
        this.placementName = placementName;
    }

    public string getPlacementName()
    {
        return placementName;
    }
}
