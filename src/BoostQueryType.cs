/*
 * Lists the stats a boost value can be queried for, such as weapon damage, crit, resistances,
 * durations, cooldowns, drops and costs. Every value is explicit. They run 0 to 7 and 9 to 44,
 * with no member at 8.
 */
using aldetor.config;

namespace aldetor {
    public enum BoostQueryType {
        MissileDamage = 0,
        MachineGunSpeed = 1,
        MachineGunDamage = 2,
        AbilityValue = 3,
        Hull = 4,
        CreditsDropLevel = 5,
        DarkMatter = 6,
        LaserAbilityDamage = 7,
        /// <summary>
        /// Shield is 9 because 8 is skipped, so a member's number cannot be worked out from its
        /// position in the list.
        /// </summary>
        Shield = 9,
        CreditsDrop = 10,
        BombDamage = 11,
        AutoTapMissileCount = 12,
        MissileMultiplicator = 13,
        CritChance = 14,
        CritFactor = 15,
        ProjectileAbilityDamage = 16,
        HyperDriveTime = 17,
        ChristmasEP2017 = 18,
        MissileCritChance = 19,
        MissileCritFactor = 20,
        LaserbeamCooldown = 21,
        AutoTapDuration = 22,
        EliteBossDamage = 23,
        MachineGunCritChance = 24,
        MachineGunCritFactor = 25,
        IonStormDamage = 26,
        LaserDronesCooldown = 27,
        GattlingGunDuration = 28,
        ProjectileResistance = 29,
        ExplosionResistenace = 30,
        LaserResistance = 31,
        MissileResistance = 32,
        EliteBossResistance = 33,
        Evasion = 34,
        AbsorbCapacity = 35,
        DeflectDuration = 36,
        DeflectCooldown = 37,
        UpgradeCost = 38,
        DoubleCreditTime = 39,
        DoubleDamageTime = 40,
        OfflineProgressionTime = 41,
        HyperDriveDamage = 42,
        BountyRushCount = 43,
        ScrapProbability = 44
    };
}
