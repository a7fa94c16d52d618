/*
 * Kinds of boost. The explicit values skip 2, 8 to 12, 15 and 17.
 */
using aldetor.savegame;
using UnityEngine;

namespace aldetor {
    public enum BoostType {
        WeaponDamageInc = 0,
        MissileDamageInc = 1,
        MachineGunDamageInc = 3,
        AbilityValueInc = 4,
        HullInc = 5,

        CritChanceInc = 6,

        CritDamageInc = 7,

        DarkMatterDropInc = 13,
        CreditsDropInc = 14,

        MachineGunSpeedInc = 16,
        BountyRushBoost = 18,
    }
}
