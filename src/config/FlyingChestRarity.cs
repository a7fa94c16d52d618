/*
 * Flying chest rarities: Silver 0 and Gold 1.
 */
namespace aldetor.config
{
    public enum FlyingChestRarity
    {
        Silver = 0,
	    Gold = 1
    }
}
