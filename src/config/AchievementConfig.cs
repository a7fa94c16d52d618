using UnityEngine;

namespace aldetor.config
{
    /// <summary>
    /// One achievement: the statistic it measures (Type) and, per rank, the value to reach, the
    /// crystal reward, and whether the rank is also unlocked as a Google Play achievement.
    /// </summary>
    [CreateAssetMenu( menuName = "AldeTor/Achievement" )]
    public class AchievementConfig : ScriptableObject, HasUUID
    {
        [System.Serializable]
        public class RankEntry
        {
            public double Value;
            public int Reward;
            public bool IsExternal;
            public string GoogleId;
        }

        [UUID] public string Id;

        public AchievementType Type;

        public int SortOrder;

        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;

        public WeakSpriteReference Sprite = new WeakSpriteReference();

        /// <summary>
        /// One entry per rank from Bronce1 (index 0) to GoldUltimate (index 9).
        /// </summary>
        public RankEntry[] Ranks = new RankEntry[10];

        public string GetUUID()
        {
            return Id;
        }

        /// <summary>
        /// Rank None is the floor: it needs 0, so every value reaches it.
        /// </summary>
        public double GetValue( AchievementRank _rank )
        {
            if ( _rank == AchievementRank.None )
            {
                return 0;
            }
            return Ranks[(int) _rank - 1].Value;
        }

        public int GetReward( AchievementRank _rank )
        {
            return Ranks[(int) _rank - 1].Reward;
        }

        public bool isExternal( AchievementRank _rank )
        {
            return Ranks[(int) _rank - 1].IsExternal;
        }

        public string GetGoogleId( AchievementRank _rank )
        {
            return Ranks[(int) _rank - 1].GoogleId;
        }
    }
}
