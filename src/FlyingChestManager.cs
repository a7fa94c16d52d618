/*
 * Lazily created manager that chooses the current flying chest and reports when the last one was
 * collected. It keeps that state in TransactionDBManager's chest statistics rather than in its own
 * fields. CurrentChest validates the stored chest id; if the id is missing or unknown, it picks a
 * new chest by weighted random among eligible configs and stores it with a
 * SetCurrentChestTransaction. The ISaveGameDataManager members route refresh and save through
 * restoreState and saveState. SaveData_v01 describes the versioned save format that
 * ConvertSaveGame converts.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.savegame;
using aldetor.transaction;
using UnityEngine;

namespace aldetor
{
    public class FlyingChestManager : ISaveGameDataManager
    {
        #region singleton
        private static FlyingChestManager instance;

        private FlyingChestManager()
        {
            restoreState();
        }

        public static FlyingChestManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FlyingChestManager();
                }
                return instance;
            }
        }
        #endregion

        public static SaveData_v01 ConvertSaveGame(object _obj)
        {
            return SaveData_v01.Convert(_obj);
        }

        private SaveGameDataV3 getSaveGame()
        {
            return null;
        }

        private void saveState()
        {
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

        public void restoreState()
        {
        }

        public DateTime LastChest
        {
            get
            {
                return TransactionDBManager.Instance.Statistics.chests.LastChest;
            }
        }

        public FlyingChestConfig CurrentChest
        {
            get
            {
                var chestId = TransactionDBManager.Instance.Statistics.chests.CurrentChestId;
                // An id that no longer matches any loaded config counts as missing, so a removed
                // chest gets replaced.
                if (chestId == null || FlyingChestConfigManager.Instance.GetById(chestId) == null)
                {
                    FlyingChestConfig chestConfig = choseChest();
                    if (chestConfig != null)
                    {
                        SetCurrentChestTransaction trans = new SetCurrentChestTransaction(chestConfig.Id);
                        TransactionDBManager.Instance.ApplyTransaction(trans);
                    }
                }
                
                // Re-read after the transaction. If no chest was eligible, the old value remains,
                // and an unknown id then yields null.
                chestId = TransactionDBManager.Instance.Statistics.chests.CurrentChestId;
                if (chestId != null)
                {
                    return FlyingChestConfigManager.Instance.GetById(chestId);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when nothing is eligible or every candidate's Chance is zero.
        /// </summary>
        private FlyingChestConfig choseChest()
        {
            var allChests = FlyingChestConfigManager.Instance.AllChestConfigs;
            List<FlyingChestConfig> candidates = new List<FlyingChestConfig>();
            
            DateTime now = DateTime.UtcNow;

            for (int i=0; i<allChests.Count; ++i)
            {
                var chestConfig = allChests[i];
                // Chests tied to an event are eligible only while that event is active; a null
                // Event never excludes a chest.
                if (chestConfig.Event != null && !chestConfig.Event.IsActive)
                {
                    continue;
                }
                DateTime lastChestTimestamp = TransactionDBManager.Instance.Statistics.chests.GetChestTimestamp(chestConfig.Id);
                // A chest becomes eligible once its own last timestamp plus its cooldown lies
                // strictly before now.
                DateTime nextChestPossible = lastChestTimestamp.Add(chestConfig.Cooldown.GetDuration());

                if (DateTime.Compare(nextChestPossible, now) < 0)
                {
                    candidates.Add(chestConfig);
                }
            }

            FlyingChestConfig chosenChest = null;
            if (candidates.Count > 0)
            {
                float totalChance = 0;
                for (int i=0; i<candidates.Count; ++i)
                {
                    totalChance += candidates[i].Chance;
                }

                // Weighted pick: r lies between 0 and the total, and the first candidate whose
                // running sum exceeds r wins. Example: chances 1 and 3 give a total of 4; r = 2.5
                // passes the first (sum 1) and picks the second (sum 4).
                float r = UnityEngine.Random.value * totalChance;
                totalChance = 0;

                for (int i=0; i<candidates.Count; ++i)
                {
                    totalChance += candidates[i].Chance;
                    if (r < totalChance)
                    {
                        chosenChest = candidates[i];
                        break;
                    }
                }
            }

            return chosenChest;
        }

        [Serializable]
        public class SaveData_v01 : SaveGameDataV3
        {
            /// <summary>
            /// Version reports 1 for this save layout.
            /// </summary>
            public override int Version
            {
                get
                {
                    return 1;
                }
            }

            public string CurrentChest;
            public Dictionary<string, DateTime> ChestTimestamps = new Dictionary<string, DateTime>();
            public DateTime LastChest;

            public SaveData_v01()
            {
            }

            /// <summary>
            /// Delegates conversion of a loaded object to SaveGameUtil for this type.
            /// </summary>
            public static SaveData_v01 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

    }
}
