/*
 * Instant boost kinds, numbered 0 to 5 in declaration order.
 */
namespace aldetor.config {
    public enum InstantBoostType {
        Credits = 0,
        Diamonds = 1,
        MGSpeed = 2,
        MissileStorm = 3,
        MGDamage = 4,
        MissileDamage = 5
    }
}
