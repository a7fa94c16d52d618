/*
 * Contents of a flying chest: currency, item, upgrade credits or energy.
 */
namespace aldetor.config
{
    public enum FlyingChestType
    {
        Currency = 0,
        Item = 1,
        UpgradeCredits = 2,
        Energy = 3
    }
}
