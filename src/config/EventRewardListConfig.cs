/*
 * Asset holding an ordered list of reward tiers under a UUID, plus inspector context actions that
 * bulk-edit those tiers in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.transaction.db;

namespace aldetor.config
{
	[CreateAssetMenu(menuName = "AldeTor/Event/Reward List")]
	public class EventRewardListConfig : ScriptableObject
	{
		[UUID]
		public string Id;
		public List<EventReward> RewardList = new List<EventReward>();

		[ContextMenu("Dont Export Loca!")]
		public void MarkLocaNonExport()
		{
			for (int i = 0; i < RewardList.Count; i++)
			{
				RewardList[i].Description.DontExport = true;
			}
		}

		[ContextMenu("Set Singularity Key")]
		public void SetSingularityKey()
		{
			for (int i = 0; i < RewardList.Count; i++)
			{
				EventReward reward = RewardList[i];
				List<EventRewardEntry> entries = reward.Rewards;
				for (int j = 0; j < entries.Count; j++)
				{
					EventRewardEntry entry = entries[j];
					entry.ItemType = WalletManager.ConsumableItemType.Singularity_Key;
				}
			}
		}

		[ContextMenu("Set Singularity Parts")]
		public void SetSingularityParts()
		{
			for (int i = 0; i < RewardList.Count; i++)
			{
				EventReward reward = RewardList[i];
				List<EventRewardEntry> entries = reward.Rewards;
				for (int j = 0; j < entries.Count; j++)
				{
					EventRewardEntry entry = entries[j];
					if (entry.Type == EventRewardType.ShipParts)
					{
						switch (entry.ShipPart.Type)
						{
							case ShipPartType.Cockpit:
								entry.ShipPart = ConfigHelper.Instance.shipParts.GetById("c58c5a3a-f18f-4d52-860a-e8e8d1248ae9");
								break;
							case ShipPartType.Wing:
								entry.ShipPart = ConfigHelper.Instance.shipParts.GetById("ec275a1c-8dcc-4bb6-8beb-c2f146b99f8c");
								break;
							case ShipPartType.Jet:
								entry.ShipPart = ConfigHelper.Instance.shipParts.GetById("7f2fe571-8765-4083-b7c1-64a598313147");
								break;
						}
					}
				}
			}
		}
	}
}
