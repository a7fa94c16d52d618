/*
 * Describes one timed event as an asset: its token, reward lists, boss progression and UI
 * references. Activity and time left come from Timing, gated by Enabled. Boss data comes from
 * EventMapConfig when one is assigned and otherwise from EventBossConfig, and the map path treats
 * progress as one-based. GetReward serves the ordered Rewards list first and then a repeatable
 * pick from ExtraRewards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.debug;
using aldetor.transaction.db;
using Random = UnityEngine.Random;

namespace aldetor.config
{
	[CreateAssetMenu(menuName = "AldeTor/Event/Event")]
	public class EventConfig : ScriptableObject, HasUUID, ISanityCheck, IHasWeakReference
	{
		public enum TimingType
		{
			Local,
			UTC
		}

		public enum DoubleEPType
		{
			None,
			EventEPDoubler
		}

		[UUID]
		public string Id;

		public bool Enabled;

		[Header("Timing")]
		public CFTiming Timing;

		[Header("Tokens")]
		public WalletManager.ConsumableItemType Token;

		[Header("Rewards")]
		public EventRewardListConfig Rewards;

		public EventRewardListConfig ExtraRewards;

		[Header("Notifications UI")]
		public WeakPrefetchableReference NotificationButton;

		public WeakPrefetchableReference NotificationOverlay;
		[SerializeField]
		private int notifivationOffsetHours;

		[SerializeField]
		private LocalNotificationConfig localNotification;

		public bool HasNotification
		{
			get
			{
				// Needs both an assigned notification config and passing conditions on it.
				return localNotification != null && localNotification.CanTrigger;
			}
		}

		public List<DateTime> NotificationTimes
		{
			get
			{
				return Timing.StartTimes;
			}
		}

		public LocalNotificationConfig NotificationConfig
		{
			get { return localNotification; }
		}

		[Header("UI")]
		public WeakPrefetchableReference EventButton;
		public WeakPrefetchableReference ChestButton;
		public WeakPrefetchableReference ChestScreen;
		public WeakPrefetchableReference Box3dObject;

		[Header("Event Boss")]
		public WeakPrefetchableReference EventBossScreen;
		public WeakPrefetchableReference EventXPScreen;
		public EventBossConfig EventBossConfig;
		public EventMapConfig EventMapConfig;
		public EventRewardListConfig	BossRewards;
		public WalletManager.ConsumableItemType	XPItem;
		public WalletManager.ConsumableItemType	EPDoubler;
		public string GetUUID()
		{
			return Id;
		}

		public InventoryEnergy.EnergyTypes EnergyType
		{
			get
			{
				// Without a map the event falls back to the event energy type.
				if (EventMapConfig != null)
				{
					return EventMapConfig.EnergyType;
				}
				else
				{
					return InventoryEnergy.EnergyTypes.EventEnergy;
				}
			}
		}
		public int EnergyAmount
		{
			get
			{
				if (EventMapConfig != null)
				{
					return EventMapConfig.EnergyAmount;
				}
				else
				{
					// Fixed amount used only when no map is assigned.
					return 10;
				}
			}
		}

		public LevelBackgroundConfig GetEventBackground()
		{
			if (EventMapConfig != null)
			{
				return EventMapConfig.Background;
			}
			else
			{
				return EventBossConfig.Background;
			}
		}
		
		/// <summary>
		/// With a map, progress 1 reads map entry 0 and any progress outside the map gives sector
		/// 0; without a map, progress is passed unchanged to the boss config.
		/// </summary>
		public int GetEventBossSector(int _progress)
		{
			if (EventMapConfig != null)
			{
				int idx = _progress - 1;
				EventMapEntry entry = EventMapConfig.GetEntry(idx);
				if (entry != null)
				{
					return entry.BossSector;
				}
				else return 0;
			}
			else
			{
				return EventBossConfig.GetBossentry(_progress).Sector;
			}
		}

		public int getBossEP(int _progress)
		{
			if (EventMapConfig != null)
			{
				int idx = _progress - 1;
				EventMapEntry entry = EventMapConfig.GetEntry(idx);
				if (entry != null)
				{
					return entry.BossEP;
				}

				else return 0;
			}
			else
			{
				return EventBossConfig.GetBossentry(_progress).XP;
			}
		}

		public WeakCommandGroupReference GetEventBoss(int _progress)
		{
			if (EventMapConfig != null)
			{
				int idx = _progress - 1;
				Debug.Log("idx is: " + idx);
				EventMapEntry entry = EventMapConfig.GetEntry(idx);
				if (entry != null)
				{
					return entry.BossGroup;
				}
				else return null;
			}
			else
			{
				return EventBossConfig.GetBossentry(_progress).BossGroup;
			}
		}

		/// <summary>
		/// Looks up the taken boss-reward index in the statistics using the BossRewards list's Id
		/// as key.
		/// </summary>
		public int GetEventBossRewardIdx(Statistics _statistics)
		{
			return _statistics.eventProgress.GetTakenBossRewardIdx(BossRewards.Id);
		}

		public EventReward GetEventBossReward(int _idx)
		{
			if (BossRewards != null)
			{
				// Clamps the index into the list, so with four rewards an index of 7 gives the
				// last reward and -1 gives the first.
				int idx = Mathf.Clamp(_idx, 0, BossRewards.RewardList.Count - 1);
				return BossRewards.RewardList[idx];
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Runs every check before returning so all problems are logged in one pass, each with this
		/// asset as log context.
		/// </summary>
		public bool DoSanityCheck()
		{
			bool ok = true;
			if (BossRewards == null)
			{
				Debug.Log("Event has no Boss Rewards.", this);
				ok = false;
			}
			if (!Timing.DoSanityCheck())
			{
				Debug.LogWarning("Event has invalid timing configuration.", this);
				ok = false;
			}
			return ok;
		}


		public bool IsActive
		{
			get
			{
				// A disabled event is never active, whatever its timing says.
				if (Enabled == false) return false;
				return Timing.IsActive;
			}
		}

		public TimeSpan TimeLeft
		{
			get
			{
				return Timing.TimeLeft;
			}
		}
		public bool CanBeActive
		{
			get
			{
				if (Enabled == false) return false;
				return Timing.CanBeActive;
			}
		}

		/// <summary>
		/// Indices inside Rewards map directly; indices past its end pick from ExtraRewards;
		/// negative indices, or past-end ones with no ExtraRewards, give null.
		/// </summary>
		public EventReward GetReward(int _idx)
		{
			if(_idx >= 0 && _idx < Rewards.RewardList.Count)
			{
				return Rewards.RewardList[_idx];
			}
			else if(_idx >= Rewards.RewardList.Count && ExtraRewards != null)
			{
				// The global random state is saved here and restored below so the seeded pick does
				// not disturb other users of UnityEngine.Random.
				Random.State oldState = Random.state;
				Random.InitState(_idx); // Seeded with the reward idx, so someone who skips a lot of extra events doesn't get more rewards.
				// Because the seed is the index itself, the same index always picks the same extra
				// reward; every call for index 12 returns the same entry.
				int randomIndex = Random.Range(0, ExtraRewards.RewardList.Count);
				EventReward ret = ExtraRewards.RewardList[randomIndex];
				Random.state = oldState;
				return ret;
			}

			return null;
		}


		/// <summary>
		/// Returns a new list holding the six UI and boss-screen references in a fixed order.
		/// </summary>
		public List<IWeakReference> GetWeakReferences()
		{
			List<IWeakReference> ret = new List<IWeakReference>();
			ret.Add(EventButton);
			ret.Add(ChestButton);
			ret.Add(ChestScreen);
			ret.Add(Box3dObject);
			ret.Add(EventBossScreen);
			ret.Add(EventXPScreen);
			return ret;
		}
	}
}
