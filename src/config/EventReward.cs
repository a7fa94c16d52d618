/*
 * One reward tier: the token count needed to claim it, a description and its reward entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.transaction.db;
namespace aldetor.config
{
	[Serializable]
	public class EventReward
	{
		public int NeededTokens;
		public LocalizableTextProperty	Description;
		public List<EventRewardEntry> Rewards = new List<EventRewardEntry>();
        /// <summary>
        /// Builds a new list where each entry passes through GetExchangedEntry, so unchanged
        /// entries are the same instances as in Rewards.
        /// </summary>
        public List<EventRewardEntry> GetRewards(ShipData _shipData)
		{
			List<EventRewardEntry> ret = new List<EventRewardEntry>();
			for (int i = 0; i < Rewards.Count; i++)
			{
				EventRewardEntry entry = Rewards[i].GetExchangedEntry(_shipData);
				ret.Add(entry);
			}
			return ret;
		}
	}
}
