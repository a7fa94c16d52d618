/*
 * Lays out an event map as an ordered list of entries, each able to carry a boss sector, EP value
 * and command group, alongside the map's energy settings, background and reward list. EventConfig
 * reads entries by zero-based index through GetEntry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.transaction.db;
using System.Linq;
namespace aldetor.config
{
	[CreateAssetMenu(menuName = "AldeTor/Event/Map")]
	public class EventMapConfig : ScriptableObject, IHasWeakReference
	{
		public InventoryEnergy.EnergyTypes	EnergyType;
		public int			EnergyAmount;
		public LevelBackgroundConfig	Background;

		public List<EventMapEntry> MapStructure = new List<EventMapEntry>();

		[ContextMenu("Dont Export Loca!")]
		public void MarkLocaNonExport()
		{
			for (int i = 0; i < MapStructure.Count; i++)
			{
				MapStructure[i].Name.DontExport = true;
			}
		}

		public EventRewardListConfig	Rewards;

		public EventReward GetBossReward(int _idx)
		{
			// Clamped like the event's boss reward, so out-of-range indices return the first or
			// last reward.
			int idx = Mathf.Clamp(_idx, 0, Rewards.RewardList.Count - 1);
			return Rewards.RewardList[idx];
		}

		public EventMapEntry GetEntry(int _idx)
		{
			// Out-of-range indices return null instead of throwing; EventConfig turns that into 0
			// or null for its boss queries.
			if(_idx >= 0 && _idx < MapStructure.Count )
			{
				return MapStructure[_idx];
			}
			else return null;
		}

		public List<IWeakReference> GetWeakReferences()
		{
			List<IWeakReference> ret = new List<IWeakReference>();
			for (int i = 0; i < MapStructure.Count; i++)
			{
				EventMapEntry entry = MapStructure[i];
				// Only boss entries contribute their command group.
				if (entry.Type == EventMapEntryTypes.Boss)
				{
					ret.Add(entry.BossGroup);
				}
			}
			return ret;
		}
	}

	[Serializable]
	public class EventMapEntry
	{
		public EventMapEntryTypes Type;
		public LocalizableTextProperty	Name;
		public int		BossSector;
		public int		BossEP;
		public WeakCommandGroupReference	BossGroup;
		public List<EventRewardEntry> Rewards = new List<EventRewardEntry>();
	}
}
