/*
 * Classifies boost query types by how BoostHelper applies their factor. Types in the additive set
 * add it, the one type in the multiplicative set multiplies by it, and every other type uses the
 * percentage mode, origin times one plus the factor.
 */
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;


namespace aldetor
{
    public static class BoostQueryTypeExtension
    {
        /// <summary>
        /// Adding a type here changes its math from percentage to plain addition, e.g. a crit
        /// chance of 0.05 with factor 0.1 becomes 0.15 instead of 0.055.
        /// </summary>
        private static HashSet<BoostQueryType> additives = new HashSet<BoostQueryType>()
        {
            BoostQueryType.AutoTapMissileCount,
            BoostQueryType.CritChance,
            BoostQueryType.CritFactor,
            BoostQueryType.MissileCritChance,
            BoostQueryType.MissileCritFactor,
            BoostQueryType.MachineGunCritChance,
            BoostQueryType.MachineGunCritFactor,
            BoostQueryType.HyperDriveTime,
            BoostQueryType.LaserbeamCooldown,
            BoostQueryType.AutoTapDuration,
            BoostQueryType.LaserDronesCooldown,
            BoostQueryType.Evasion,
            BoostQueryType.DeflectCooldown,
            BoostQueryType.OfflineProgressionTime,
            BoostQueryType.BountyRushCount,
            BoostQueryType.ScrapProbability,
        };
        private static HashSet<BoostQueryType> multiplicatives = new HashSet<BoostQueryType>()
        {
            BoostQueryType.MissileMultiplicator
        };

        public static bool isAdditive(this BoostQueryType _type)
        {
            return additives.Contains(_type);
        }

        public static bool isMultiplicative(this BoostQueryType _type)
        {
            return multiplicatives.Contains(_type);
        }


    }
}
