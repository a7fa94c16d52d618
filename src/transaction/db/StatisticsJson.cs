/*
 * Mirrors the player's statistics in a shape JsonUtility can read and write. Each group of
 * counters is a nested serializable class, and keyed data is kept as lists of key/value entries,
 * since JsonUtility does not serialize dictionaries. Read-only properties such as Counts,
 * Timestamps, Taken, Seen and EventData rebuild a new dictionary from those lists on every access,
 * parsing keys and turning Unix-second values into DateTime on the way. Several counters are
 * jsonlong wrappers, read through ULongValue during conversion. The private open flags and empty
 * Draw methods take no part in any conversion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.transaction.db
{
	[System.Serializable]
	public class StatisticsJson
	{
		public jsonlong v = new jsonlong();
		/// <summary>
		/// Every group is created in its initializer, so a fresh instance has no null groups.
		/// </summary>
		public Progress progress = new Progress();
		public Kills kills = new Kills();
		public Currencies currencies = new Currencies();
		public Ship ship = new Ship();
		public Consumables consumables = new Consumables();
		public DailyRaffle dailyRaffle = new DailyRaffle();
		public Shop shop = new Shop();
		public Ads ads = new Ads();
		public Tech tech = new Tech();
		public Chests chests = new Chests();
		public Migration migration = new Migration();
		public Rating rating = new Rating();
		public Meta meta = new Meta();
		public Achievements achievements = new Achievements();
		public Events events = new Events();
		/// <summary>
		/// A list of key/entry pairs rather than a dictionary so JsonUtility can read it; no
		/// property in this class turns it into a map.
		/// </summary>
		public List<WheelOfFortune.EntryList> wheelOfFortune = new List<WheelOfFortune.EntryList>();

		public StatisticsEventProgress eventProgress = new StatisticsEventProgress();
		public StatisticsTimers timers = new StatisticsTimers();

		private bool open = true;

		[System.Serializable]
		public class WheelOfFortune
		{
			[System.Serializable]
			public class Entry
			{
				public int lastUsed;
				public int draws;
			}

			[System.Serializable]
			public class EntryList
			{
				public string k;
				public Entry v;
			}
		}

		[System.Serializable]
		public class Progress
		{
			public int sector;
			public int highestSector;
			public int dimension;
			public int sectorKills;
			public int lastIdleReward;
			public int lastSessionStart;
			public double playTime;
			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Kills
		{
			public jsonlong enemies = new jsonlong();
			public jsonlong boss = new jsonlong();
			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Currencies
		{
			[System.Serializable]
			public class CurrencyStats
			{
				public double sector;
				public double dimension;
				public double accumulated;
				private bool open = true;

				public void Draw(string _name)
				{
				}
			}

			/// <summary>
			/// The empty object initializer still creates the object, so credits exists with all
			/// three totals at zero.
			/// </summary>
			public CurrencyStats credits = new CurrencyStats
			{
				
			};

			public double spentDarkMatter;

			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Ship
		{
			public jsonlong scrap = new jsonlong();
			public jsonlong fragments = new jsonlong();
			public jsonlong convertedScrap = new jsonlong();
			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Consumables
		{
			[System.Serializable]
			public class ConsumablesEntry : GenericKV<string, jsonlong>
			{

			}

			public List<ConsumablesEntry> data = new List<ConsumablesEntry>();
			private bool open = true;
			/// <summary>
			/// Builds a new map on every read. Keys are decimal strings of ConsumableItemType
			/// values, so an entry with k "3" becomes (ConsumableItemType)3, even when no enum
			/// member has that value. Keys that do not parse as int are skipped, and two entries
			/// parsing to the same number make Dictionary.Add throw.
			/// </summary>
			public Dictionary<WalletManager.ConsumableItemType, ulong> Counts
			{
				get
				{
					Dictionary<WalletManager.ConsumableItemType, ulong> retVal = new Dictionary<WalletManager.ConsumableItemType, ulong>();
					for(int i = 0; i < data.Count; ++i)
					{
						int val;
						if(int.TryParse(data[i].k, out val))
						{
							WalletManager.ConsumableItemType cit =(WalletManager.ConsumableItemType)val;
							retVal.Add(cit, data[i].v.ULongValue);
						}
					}
					return retVal;
				}
			}

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class DailyRaffle
		{
			public int takenRewards;
			public int lastDay;
			public int currentMonth;
			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Shop
		{
			public jsonlong spentCrystals = new jsonlong();
			public BuyedPackages buyedPackages = new BuyedPackages();
			public List<PremiumPackagaData> buyedPremiumPackages = new List<PremiumPackagaData>();
			private bool open = true;
			private bool openPremium = true;

			public void Draw()
			{
			}

			[System.Serializable]
			public class BuyedPackages
			{
				[System.Serializable]
				public class BuyedPackagesEntry : GenericKV<string, jsonlong>
				{

				}

				public List<BuyedPackagesEntry> data = new List<BuyedPackagesEntry>();
				private bool open = true;

				/// <summary>
				/// Copies the entries into a new map on each read. Keys are used exactly as stored,
				/// and a repeated key makes Dictionary.Add throw.
				/// </summary>
				public Dictionary<string, ulong> Counts
				{
					get
					{
						Dictionary<string, ulong> retVal = new Dictionary<string, ulong>();
						for(int i = 0; i < data.Count; ++i)
						{
							retVal.Add(data[i].k, data[i].v.ULongValue);
						}
						return retVal;
					}
				}

				public void Draw()
				{
				}
			}

			[System.Serializable]
			public class PremiumPackagaData
			{
				public string pid;
				public string tid;
				public int ts;
			}
		}

		[System.Serializable]
		public class Ads
		{
			public jsonlong offline = new jsonlong();
			public jsonlong chest = new jsonlong();
			public List<int> freeCrystalViews = new List<int>();

			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Tech
		{
			[System.Serializable]
			public class Used
			{
				[System.Serializable]
				public class UsedEntry : GenericKV<string, jsonlong>
				{

				}

				public List<UsedEntry> data = new List<UsedEntry>();

				private bool open = true;

				/// <summary>
				/// Same conversion as BuyedPackages.Counts: one map entry for each list entry, and
				/// duplicate keys throw.
				/// </summary>
				public Dictionary<string, ulong> Counts
				{
					get
					{
						Dictionary<string, ulong> retVal = new Dictionary<string, ulong>();
						for(int i = 0; i < data.Count; ++i)
						{
							retVal.Add(data[i].k, data[i].v.ULongValue);
						}
						return retVal;
					}
				}

				public void Draw()
				{
				}
			}
			public Used used = new Used();

			private bool open = true;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Chests
		{
			public int lastChest;
			public string currentChestId;
			public jsonlong chestsOpened = new jsonlong();
			/// <summary>
			/// Private but marked SerializeField, so JsonUtility reads and writes it and
			/// Timestamps reflects the stored values.
			/// </summary>
			[SerializeField]
			private List<jsonStringInt> timestamps = new List<jsonStringInt>();

			private bool open = true;

			/// <summary>
			/// Each stored value is seconds since the Unix epoch, so an entry with v 86400 maps to
			/// the epoch plus one day. Keys must be unique, or Add throws.
			/// </summary>
			public Dictionary<string, DateTime> Timestamps
			{
				get
				{
					Dictionary<string, DateTime> retVal = new Dictionary<string, DateTime>();
					foreach(jsonStringInt e in timestamps)
					{
						retVal.Add(e.k, new DateTime(1970, 1, 1).AddSeconds(e.v));
					}
					return retVal;
				}
			}

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Migration
		{
			public List<string> migrated = new List<string>();

			private bool open = false;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Rating
		{
			public int timestamp;
			public int count;
			public int answer;
			private bool open = false;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Meta
		{
			/// <summary>
			/// Initialized to empty strings, so these fields are non-null on a fresh instance.
			/// </summary>
			public string installVersion = string.Empty;
			public string abGroup = string.Empty;
			public string name = string.Empty;
			public bool dsvgoAccepted;
			public int dsvgoClientTimestamp;
			public int dsvgoServerTimestamp;

			private bool open = false;

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Achievements
		{
			[System.Serializable]
			public class AchievementsEntry : GenericKV<string, int>
			{

			}

			public List<AchievementsEntry> taken = new List<AchievementsEntry>();
			public List<AchievementsEntry> seen = new List<AchievementsEntry>();
			private bool openTaken = true;
			private bool openSeen = true;

			/// <summary>
			/// Taken and Seen each build a new map from their own list on every read. A key that
			/// appears twice in one list makes Add throw.
			/// </summary>
			public Dictionary<string, int> Taken
			{
				get
				{
					Dictionary<string, int> retVal = new Dictionary<string, int>();
					for(int i = 0; i < taken.Count; ++i)
					{
						retVal.Add(taken[i].k, taken[i].v);
					}
					return retVal;
				}
			}

			public Dictionary<string, int> Seen
			{
				get
				{
					Dictionary<string, int> retVal = new Dictionary<string, int>();
					for(int i = 0; i < seen.Count; ++i)
					{
						retVal.Add(seen[i].k, seen[i].v);
					}
					return retVal;
				}
			}

			public void Draw()
			{
			}
		}

		[System.Serializable]
		public class Events
		{
			[System.Serializable]
			public class EventEntry
			{
				public int takenReward;
				public List<jsonStringInt> tokenDrops = new List<jsonStringInt>();
			}

			[System.Serializable]
			public class EventList
			{
				public string k;
				/// <summary>
				/// Created by default, because EventData dereferences v and its tokenDrops
				/// directly.
				/// </summary>
				public EventEntry v = new EventEntry();
			}

			private bool open = false;
			public List<EventList> data = new List<EventList>();

			/// <summary>
			/// Converts each stored event into the Statistics.Events.EventEntry runtime type.
			/// takenReward is copied as is. Each token drop whose key parses as int is added under
			/// that int with its value, so a drop with k "12" and v 5 is added as 12 and 5. Drops
			/// with non-numeric keys are left out.
			/// </summary>
			public Dictionary<string, Statistics.Events.EventEntry> EventData
			{
				get
				{
					Dictionary<string, Statistics.Events.EventEntry> retVal = new Dictionary<string, Statistics.Events.EventEntry>();
					for(int i = 0; i < data.Count; ++i)
					{
						string key = data[i].k; 
						Statistics.Events.EventEntry entry = new Statistics.Events.EventEntry();
						entry.takenReward = data[i].v.takenReward;

						for(int j = 0; j < data[i].v.tokenDrops.Count; ++j)
						{
							jsonStringInt js = data[i].v.tokenDrops[j];
							// The -1 is only a starting value, because TryParse always overwrites
							// it.
							int tokenId = -1;
							if(int.TryParse(js.k, out tokenId))
							{
								entry.tokenDrops.Add(tokenId, js.v);
							}
						}

						// An event key repeated across the list makes Add throw.
						retVal.Add(key, entry);
					}
					return retVal;
				}
			}

			public void Draw()
			{
			}
		}

		public void Draw()
		{
		}
	}
}
