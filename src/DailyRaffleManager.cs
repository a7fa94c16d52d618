using System;
using System.Collections;
using aldetor.config;
using aldetor.savegame;
using aldetor.transaction;
using aldetor.util;

namespace aldetor
{
    /// <summary>
    /// Daily raffle state. The config is loaded in InitCo; the day of the last reward is read from
    /// the transaction statistics, which DailyRewardTransaction writes.
    /// </summary>
    public class DailyRaffleManager : ISaveGameDataManager
    {
        #region singleton
        private static DailyRaffleManager instance;

        private DailyRaffleManager()
        {
            restoreState();
        }

        public static DailyRaffleManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DailyRaffleManager();
                }
                return instance;
            }
        }
        #endregion

        private DailyRaffleConfig config;

        public static SaveData_v01 ConvertSaveGame(object _obj)
        {
            return SaveData_v01.Convert(_obj);
        }

        public bool supportsRefresh()
        {
            return true;
        }

        public void RefreshData()
        {
            restoreState();
        }

        public void SaveData()
        {
            saveState();
        }

        private void restoreState()
        {
        }

        private void saveState()
        {
        }

        public IEnumerator InitCo()
        {
            var configLoader = new AsyncConfigLoader<DailyRaffleConfig>();
            yield return configLoader.LoadCo();
            // There is one raffle; with no asset the config stays null.
            if (configLoader.Data.Length > 0)
            {
                config = configLoader.Data[0];
            }
        }

        /// <summary>
        /// Same rule as DailyRewardTransaction.CheckPreConditions: a reward is available once the
        /// local day is later than the day of the last reward.
        /// </summary>
        public bool IsRewardAvailable
        {
            get
            {
                DateTime today = DateTimeUtil.GetDayDateTime(DateTime.Now);
                return DateTimeUtil.IsLater(today, TransactionDBManager.Instance.Statistics.dailyRaffle.LastDay);
            }
        }

        /// <summary>
        /// Moves the legacy "DAILY_RAFFLE" file into the statistics once. The file is marked deleted
        /// only once the transaction is applied.
        /// </summary>
        public void TryMigrateState()
        {
            if (!TransactionDBManager.Instance.Statistics.migration.IsMigrated("DAILY_RAFFLE") && SaveGameUtil.ExistsFile("DAILY_RAFFLE"))
            {
                SaveGameDataV3 state = SaveGameManager.Instance.GetState(this);
                SaveData_v01 data = ConvertSaveGame(state);
                MigrateDailyRaffleTransaction transaction = new MigrateDailyRaffleTransaction(data.LastDay, data.CurrentMonth, data.RewardsTaken);
                if (TransactionDBManager.Instance.CanApply(transaction))
                {
                    TransactionDBManager.Instance.ApplyTransaction(transaction);
                    SaveGameUtil.MarkFileDeleted("DAILY_RAFFLE");
                }
            }
        }

        [Serializable]
        public class SaveData_v01 : SaveGameDataV3
        {
            public override int Version
            {
                get
                {
                    return 1;
                }
            }

            public DateTime LastDay;
            public DateTime CurrentMonth;
            public int RewardsTaken;

            public SaveData_v01()
            {
            }

            public static SaveData_v01 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }
    }
}
