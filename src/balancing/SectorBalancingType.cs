/*
 * Per-sector balancing values, covering enemy and boss stats, dark matter and the missile storm
 * count, numbered 0 to 10.
 */
using UnityEngine;

namespace aldetor.balancing {
    public enum SectorBalancingType {
        EnemyHealth = 0,
        EnemyCredits = 1,
        EnemyCount = 2,
        EnemyDPS = 3,
        EnemyDamage = 4,
        BossDPS = 5,
        BossHealth = 6,
        ImmediateMedKitCost = 7,
        DarkMatter = 8,
        DarkMatterMultiplicator = 9,
        MissileStormCount = 10
    }
}
