/// <summary>
/// Banner screen positions; members start at 1, so the default value 0 matches neither.
/// </summary>
public enum IronSourceBannerPosition
{
    TOP = 1,
    BOTTOM = 2
}
