/*
 * Instant boost rarities: Silver 0 and Gold 1.
 */
namespace aldetor.config
{
    public enum InstantBoostRarity
    {
        Silver = 0,
        Gold = 1
    }
}
