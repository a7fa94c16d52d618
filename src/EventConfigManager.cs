/*
 * Holds the loaded event configurations behind a lazily created singleton. A caller runs the
 * InitCo coroutine, which waits for an AsyncConfigLoader to finish and then stores its array for
 * lookups by id and as a read-only collection. HasUntakenRewards walks that collection and checks
 * each active event's next reward against the wallet and the taken-reward statistics.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;

namespace aldetor
{
    public class EventConfigManager
    {
        static EventConfigManager instance = null;

        /// <summary>
        /// Starts as an empty collection so EventConfigs can be enumerated before InitCo has
        /// finished.
        /// </summary>
        ReadOnlyCollection<EventConfig> readOnlyEventConfigs = new ReadOnlyCollection<EventConfig>(new List<EventConfig>());
        /// <summary>
        /// Stays null until InitCo has run, so GetById must not be called before then.
        /// </summary>
        EventConfig[] eventConfigs = null;

        public EventConfigManager()
        {
        }

        public static EventConfigManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EventConfigManager();
                }
                return instance;
            }
        }

        public ReadOnlyCollection<EventConfig> EventConfigs
        {
            get { return readOnlyEventConfigs; }
        }

        public IEnumerator InitCo()
        {
            AsyncConfigLoader<EventConfig> eventsLoader = new AsyncConfigLoader<EventConfig>();
            yield return eventsLoader.LoadCo();
            eventConfigs = eventsLoader.Data;
            // The read-only collection wraps the loaded array rather than copying it.
            readOnlyEventConfigs = new ReadOnlyCollection<EventConfig>(eventConfigs);
			yield return new WaitForEndOfFrame();
		}

        /// <summary>
        /// Linear search that returns the first config whose Id matches exactly, or null when none
        /// does.
        /// </summary>
        public  EventConfig GetById(string _id)
        {
            for (int i = 0; i < eventConfigs.Length; i++)
            {
                if (eventConfigs[i].Id == _id)
                {
                    return eventConfigs[i];
                }
            }

            return null;
        }


		
		public bool HasUntakenRewards()
		{
			var eventConfigs = EventConfigManager.Instance.EventConfigs;
			for (int i = 0; i < eventConfigs.Count; ++i)
			{
				var config = eventConfigs[i];
				if (!config.IsActive) continue;
				if (config.Rewards == null) continue;
				int inventoryItemCount = WalletManager.Instance.GetItemCount(config.Token);
				int takenRewardIdx = transaction.TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.Id);
				// True when the next untaken reward exists and the wallet holds at least its
				// NeededTokens; e.g. taken index 2 in a five-reward list whose reward needs 30
				// tokens, with 45 in the wallet, gives true.
				bool containsRewards = takenRewardIdx < config.Rewards.RewardList.Count && !(config.Rewards.RewardList[takenRewardIdx].NeededTokens > inventoryItemCount);
				if (containsRewards) return true;
			}

			return false;
		}
	}
}
