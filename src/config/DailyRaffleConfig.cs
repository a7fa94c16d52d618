/*
 * Asset listing the daily raffle's possible rewards, each a reward type with a double amount.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using aldetor.transaction;
using aldetor.transaction.db;

namespace aldetor.config {

    [CreateAssetMenu(menuName = "AldeTor/Daily Raffle")]
    public class DailyRaffleConfig : ScriptableObject {
        public enum DailyRaffleRewardType {
            Credits,
            Crystals,
            RepairKit,
            HyperDrive,
            Scrap,
            DoubleMGDamage,
            DoubleCredits,
            BountyRush,
            AdvancedToken,
            EliteToken,
            TimeWarp
        }

        [Serializable]
        public class DailyRaffleReward {
            public DailyRaffleRewardType Type;
            public double Amount;
        }

        /// <summary>
        /// Pairs a reward with the Action that applies it. Because it lacks Serializable, Unity
        /// does not store it in the asset.
        /// </summary>
        public class RewardWithTransaction {
            public DailyRaffleReward Reward;
            public Action Transaction;
        }

        public List<DailyRaffleReward> Rewards;
    }
}
