/*
 * Stat modifiers a ship part can carry. None is 0, and thirteen modifier kinds follow, numbered 1
 * to 13 without gaps.
 */
namespace aldetor.config {
    public enum ShipPartModifierType {
        None = 0,
        Gold = 1,
        Hull = 2,
        Shield = 3,
        CritDmg = 4,
        CritChance = 5,
        MachineGunDmg = 6,
        AbilityDmg = 7,
        MissileDmg = 8,
        LaserDmg = 9,
        HyperDrive = 10,
        Damage = 11,
        AutoTapMissiles = 12,
        MissileCount = 13,
    }
}
