/*
 * Measures player progress against achievement thresholds. Each achievement type maps to a getter
 * that reads a live statistic from the transaction database when called. The manager compares that
 * value with the rank thresholds in the type's config from AchievementConfigManager, so configs
 * must be loaded before any rank query. Stored taken and seen ranks decide which rank counts as
 * new, and ranks are compared by their numeric enum value.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;

namespace aldetor
{
	public class AchievementManager
    {
        #region Instance
        private static AchievementManager instance;
        public static AchievementManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AchievementManager();
                }

                return instance;
            }
        }
        #endregion Instance
        /// <summary>
        /// Reads one current statistic as a double; it runs on every query, so values are never
        /// cached.
        /// </summary>
        public delegate double valueGetter();

        #region Lookup

        /// <summary>
        /// Static table with one entry per type; types without an entry score 0 in GetValue. Each
        /// technique-usage getter first resolves the ability's config Id, then counts its uses.
        /// Dimension_Jumps is the dimension minus one, e.g. dimension 3 scores 2.
        /// </summary>
        private static Dictionary<AchievementType, valueGetter> valueGetters = new Dictionary<AchievementType, valueGetter>() {
            {AchievementType.Collected_Credits, ()=>TransactionDBManager.Instance.Statistics.currencies.Credits.Amount },
            {AchievementType.Enemies_Killed, ()=>TransactionDBManager.Instance.Statistics.kills.enemies },
            {AchievementType.Bosses_Killed, ()=>TransactionDBManager.Instance.Statistics.kills.boss },
            {AchievementType.Upgrade_MG, ()=>TransactionDBManager.Instance.ShipData.upgrades.GetLevel(ShipPropertyType.MachineGun) },
            {AchievementType.Upgrade_Missile, ()=>TransactionDBManager.Instance.ShipData.upgrades.GetLevel(ShipPropertyType.Missile) },
            {AchievementType.Upgrade_Hull, ()=>TransactionDBManager.Instance.ShipData.upgrades.GetLevel(ShipPropertyType.Hull) },
            {AchievementType.Upgrade_Tech, ()=>TransactionDBManager.Instance.ShipData.upgrades.GetLevel(ShipPropertyType.Abilities) },
            {AchievementType.Reach_Sector, ()=>TransactionDBManager.Instance.Statistics.progress.HighestSector },
            {AchievementType.Collected_Scrap, ()=>TransactionDBManager.Instance.Statistics.ship.Scrap },
            {AchievementType.Collected_Fragments, ()=>TransactionDBManager.Instance.ShipData.fragments.Count },
            {AchievementType.Used_Bomb, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Bomb_Bomb).Id) },
            {AchievementType.Used_Laser_Beam, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Laser_Beam).Id) },
            {AchievementType.Used_Gatling, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Laser_Gatling).Id) },
            {AchievementType.Used_Deflect, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Shield_Deflect).Id) },
            {AchievementType.Used_Burst, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Bomb_Burst).Id) },
            {AchievementType.Used_IonStorm, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Laser_IonStorm).Id) },
            {AchievementType.Used_Drones, ()=>TransactionDBManager.Instance.Statistics.techsUsed.GetUsedTechCount(PlayerShipConfigManager.Instance.GetAbilityConfigByType(ShipAbilityType.Laser_Drones).Id) },
            {AchievementType.Used_Techs, ()=>TransactionDBManager.Instance.Statistics.techsUsed.UsedCount },
            {AchievementType.Dimension_Jumps, ()=>TransactionDBManager.Instance.Statistics.progress.Dimension-1 },
            {AchievementType.Spent_Dark_Matter, ()=>TransactionDBManager.Instance.Statistics.currencies.SpentDarkMatter },
            {AchievementType.Chests_Opened, ()=>TransactionDBManager.Instance.Statistics.chests.OpenedChests }
        };

        #endregion Lookup

        #region Methods

        public double GetValue(AchievementType _type)
        {
            if (valueGetters.ContainsKey(_type))
            {
                return valueGetters[_type]();
            }

            // Zero for types absent from the getter table, including None.
            return 0;
        }

        /// <summary>
        /// Walks achievement types in enum value order and returns the first one whose next rank is
        /// newly reached, or None when there is none; only one type is reported per call.
        /// </summary>
        public AchievementType HasUnlocked()
        {
            foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
            {
                AchievementRank rank = HasUnlocked(type);

                if (rank != AchievementRank.None)
                {
                    return type;
                }
            }

            return AchievementType.None;
        }

        public AchievementRank GetRank(AchievementType _type)
        {

            double currentValue = GetValue(_type);
            AchievementConfig config = AchievementConfigManager.Instance.GetByType(_type);

            AchievementRank possibleRank = AchievementRank.None;

            // Includes every rank, None as well, and keeps the highest one whose threshold the
            // current value meets. E.g. thresholds of 10 and 50 for the first two ranks with a
            // value of 30 yield the first rank.
            foreach (AchievementRank rank in Enum.GetValues(typeof(AchievementRank)))
            {
                double rankValue = config.GetValue(rank);

                if (currentValue >= rankValue)
                {
                    if (rank > possibleRank)
                    {
                        possibleRank = rank;
                    }
                }
            }

            return possibleRank;
        }

        /// <summary>
        /// True as soon as any type's reached rank is above the rank already stored as taken for
        /// its config.
        /// </summary>
        public bool HasUntakenAchievements()
        {
            foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
            {
                if (type != AchievementType.None)
                {
                    AchievementConfig config = AchievementConfigManager.Instance.GetByType(type);
                    int dbRank = TransactionDBManager.Instance.Statistics.achievements.GetTakenRank(config.Id);
                    AchievementRank currentRank = GetRank(type);

                    if (currentRank > (AchievementRank)dbRank)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports only the single rank right above the highest one already taken or seen, so a
        /// rank that was seen is not announced again. E.g. taken 2 and seen 3 give 3, so rank 4 is
        /// checked; a value past rank 6's threshold still returns rank 4, and later ranks come only
        /// after rank 4 is stored as seen or taken.
        /// </summary>
        public AchievementRank HasUnlocked(AchievementType _type)
        {
            if (_type == AchievementType.None)
            {
                return AchievementRank.None;
            }

            AchievementConfig config = AchievementConfigManager.Instance.GetByType(_type);

            int takenRank = TransactionDBManager.Instance.Statistics.achievements.GetTakenRank(config.Id);
            int seenRank = TransactionDBManager.Instance.Statistics.achievements.GetSeenRank(config.Id);
            int realRank = Math.Max(takenRank, seenRank);

            // A stored rank of 10 or above has no next rank to test, so nothing is reported.
            if (realRank >= 10)
            {
                return AchievementRank.None;
            }

            AchievementRank nextRank = (AchievementRank)(realRank + 1);

            double requiredValue = config.GetValue(nextRank);
            double currentValue = GetValue(_type);

            if (currentValue >= requiredValue)
            {
                return nextRank;
            }

            return AchievementRank.None;
        }

        #endregion Methods
    }
}
