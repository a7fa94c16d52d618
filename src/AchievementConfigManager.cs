/*
 * Loads achievement configs through an asynchronous loader and serves them two ways: a lookup by
 * achievement type and a list ordered by sort order. InitCo must run as a coroutine and finish
 * before GetByType or Achievements return anything. Both collections start empty and are rebuilt
 * from scratch on each run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    public class AchievementConfigManager
    {
        private static AchievementConfigManager instance;
        /// <summary>
        /// Holds only the first config seen for each type; later duplicates stay in the sorted list
        /// but never reach this lookup.
        /// </summary>
        private Dictionary<AchievementType, AchievementConfig> achievementsLookup = new Dictionary<AchievementType, AchievementConfig>();
        private List<AchievementConfig> sortedAchivements = new List<AchievementConfig>();

        public static AchievementConfigManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AchievementConfigManager();
                }

                return instance;
            }
        }

        #region properties

        public ReadOnlyCollection<AchievementConfig> Achievements
        {
            get { return sortedAchivements.AsReadOnly(); }
        }

        #endregion

        public IEnumerator InitCo()
        {
            var achivementsLoader = new AsyncConfigLoader<AchievementConfig>();
            yield return achivementsLoader.LoadCo();

            AchievementConfig[] achievementConfigs = achivementsLoader.Data;
            achievementsLookup.Clear();
            sortedAchivements.Clear();

            for (int i = 0; i < achievementConfigs.Length; i++)
            {
                if (!achievementsLookup.ContainsKey(achievementConfigs[i].Type))
                {
                    achievementsLookup.Add(achievementConfigs[i].Type, achievementConfigs[i]);
                }

                sortedAchivements.Add(achievementConfigs[i]);
            }

            // List.Sort is unstable, so configs with equal SortOrder may come out in any order.
            sortedAchivements.Sort((_a, _b) => _a.SortOrder.CompareTo(_b.SortOrder));

            yield return new WaitForEndOfFrame();
        }

        public AchievementConfig GetByType(AchievementType _type)
        {
            if (achievementsLookup.ContainsKey(_type))
            {
                return achievementsLookup[_type];
            }

            // Null when InitCo has not run or no config has this type.
            return null;
        }
    }
}
