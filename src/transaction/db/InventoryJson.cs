using System.Collections.Generic;

namespace aldetor.transaction.db
{
	/// <summary>
	/// JSON form of the inventory partition the server sends on a recovery, read through
	/// JsonUtility; times are seconds since 1970.
	/// </summary>
	[System.Serializable]
	public class InventoryJson
	{
		public jsonlong v = new jsonlong();
		public Currencies currencies = new Currencies();
		public Consumables consumables = new Consumables();
		public Promo promo = new Promo();
		public Settings settings = new Settings();
		public InventoryFriends friends = new InventoryFriends();
		public InventoryEnergy energy = new InventoryEnergy();

		[System.Serializable]
		public class Currencies
		{
			public double credits;
			public double crystals;
			public double darkMatter;
			public double collectedDarkMatter;
		}

		[System.Serializable]
		public class Consumables
		{
			/// <summary>
			/// k is the item type's int value as text.
			/// </summary>
			[System.Serializable]
			public class ConsumablesEntry : GenericKV<string, int>
			{

			}

			public List<ConsumablesEntry> data = new List<ConsumablesEntry>();

			/// <summary>
			/// Keys that do not parse as int are skipped; a repeated key keeps the last count.
			/// </summary>
			public Dictionary<WalletManager.ConsumableItemType, int> Counts
			{
				get
				{
					Dictionary<WalletManager.ConsumableItemType, int> retVal = new Dictionary<WalletManager.ConsumableItemType, int>();
					for (int i = 0; i < data.Count; ++i)
					{
						int val;
						if (int.TryParse(data[i].k, out val))
						{
							retVal[(WalletManager.ConsumableItemType)val] = data[i].v;
						}
					}
					return retVal;
				}
			}
		}

		[System.Serializable]
		public class Promo
		{
			[System.Serializable]
			public class ActiveEntry
			{
				public string id;
				public int st;
				public int en;
			}

			[System.Serializable]
			public class HistoryEntry
			{
				public string id;
				public int c;
				public int t;
			}

			public int dontShowPopupToday;
			public List<ActiveEntry> active = new List<ActiveEntry>();
			public List<HistoryEntry> history = new List<HistoryEntry>();
		}

		[System.Serializable]
		public class Settings
		{
			[System.Serializable]
			public class SettingsEntry : GenericKV<string, GenericObjectJson>
			{

			}

			public List<SettingsEntry> data = new List<SettingsEntry>();
		}
	}
}
