/*
 * Permanent premium boosts, with None at 0 and three doublers.
 */
namespace aldetor.config {
    public enum PermanentPremiumBoostType {
        None = 0,
        CreditsDoubler = 1,
        DamageDoubler = 2,
        ChristmasEPDoubler2017 = 3
    }
}
