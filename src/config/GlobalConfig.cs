/*
 * Gathers game-wide tuning into one asset split into serializable sections, each grouping the
 * settings for one feature. The GlobalConfig asset is loaded lazily from Resources by Instance and
 * cached, and DoSanityCheck confirms exactly one such asset exists among the resources.
 * ShipFragmentConfig keeps one field per rarity and maps a rarity to it through its switch
 * helpers. GetWeakReferences forwards the changelog popup reference.
 */
using UnityEngine;
using aldetor.debug;
using System.Collections.Generic;
using aldetor.transaction.db;

namespace aldetor.config
{
	[System.Serializable]
	public class FogConfig
	{
		public bool Enabled;

		public Color Color;
		public FogMode Mode;
		public float Density;
		public float Start;
		public float End;
	}

	[System.Serializable]
	public class GlobalSectorConfig
	{
		public double BossRewardFactor;
        public double LevelHealthFactor;
        public double LevelDPSFactor;
        public double LevelDamageFactor;
    }

    [System.Serializable]
    public class DDriveConfig
    {
        public int UnlockSector;
        public int PremiumUnlockSector;
        public double PremiumSectorFactor;
        public double PremiumCost;
    }

	[System.Serializable]
	public class ChangelogConfig : IHasWeakReference
	{
		public WeakPrefetchableReference Popup;

		public List<IWeakReference> GetWeakReferences()
		{
			List<IWeakReference> ret = new List<IWeakReference>();
			ret.Add(Popup);
			return ret;
		}
	}

	[System.Serializable]
	public class DailyRaffleGlobalConfig
	{
		public int UnlockSector;
	}

	[System.Serializable]
	public class ShipFragmentConfig
	{
		public int UnlockSector;
		public int HangarUnlockSector;
		public int ScrapUnlockSecor;

		[Header("Booster")]
		public int CrystalBoosterCost;
		public int CrystalBoosterAmount;
		public int ScrapBoosterCost;
		public int ScrapBoosterAmount;

		[Header("Drop")]
		public int CommonDropSector;
		public int AdvancedDropSector;
		public int RareDropSector;
		public int EliteDropSector;
		public int UniqueDropSector;

		[Header("Scrap")]
		public float OfflineScrapFactor;
		public int CommonScrap;
		public int AdvancedScrap;
		public int RareScrap;
		public int EliteScrap;
		public int UniqueScrap;

		[Header("Probability")]
		public float ScrapProbability;
		public float OfflineScrapProbability;
		public float CommonProbability;
		public float AdvancedProbability;
		public float RareProbability;
		public float EliteProbability;
		public float UniqueProbability;

		[Header("Colors")]
		public Color CommonColor;
		public Color AdvancedColor;
		public Color RareColor;
		public Color EliteColor;
		public Color UniqueColor;

		[Header("Names")]
		public LocalizableTextProperty CommonName;
		public LocalizableTextProperty AdvancedName;
		public LocalizableTextProperty RareName;
		public LocalizableTextProperty EliteName;
		public LocalizableTextProperty UniqueName;

		[Header("Tutorial Drop")]
		public List<ShipPartConfig> FragmentDropOrder = new List<ShipPartConfig>();


		/// <summary>
		/// A rarity value outside the five cases, such as an int cast to the enum, falls back to
		/// the Unique drop sector.
		/// </summary>
		public int GetDropSector(ShipPartRarity _rarity)
		{
			switch (_rarity)
			{
				case ShipPartRarity.Common:
					return CommonDropSector;
				case ShipPartRarity.Advanced:
					return AdvancedDropSector;
				case ShipPartRarity.Rare:
					return RareDropSector;
				case ShipPartRarity.Elite:
					return EliteDropSector;
				case ShipPartRarity.Unique:
					return UniqueDropSector;
				default:
					return UniqueDropSector;
			}
		}

		/// <summary>
		/// Same mapping as GetDropSector, with unknown rarities also taking the Unique value.
		/// </summary>
		public float GetProbability(ShipPartRarity _rarity)
		{
			switch (_rarity)
			{
				case ShipPartRarity.Common:
					return CommonProbability;
				case ShipPartRarity.Advanced:
					return AdvancedProbability;
				case ShipPartRarity.Rare:
					return RareProbability;
				case ShipPartRarity.Elite:
					return EliteProbability;
				case ShipPartRarity.Unique:
					return UniqueProbability;
				default:
					return UniqueProbability;
			}
		}

		/// <summary>
		/// Unlike the drop-sector and probability lookups, unknown rarities fall back to the Common
		/// scrap amount.
		/// </summary>
		public int GetScrapAmount(ShipPartRarity _rarity)
		{
			switch (_rarity)
			{
				case ShipPartRarity.Common:
					return CommonScrap;
				case ShipPartRarity.Advanced:
					return AdvancedScrap;
				case ShipPartRarity.Rare:
					return RareScrap;
				case ShipPartRarity.Elite:
					return EliteScrap;
				case ShipPartRarity.Unique:
					return UniqueScrap;
				default:
					return CommonScrap;
			}
		}

		/// <summary>
		/// Unknown rarities get the Unique color.
		/// </summary>
		public Color GetColor(ShipPartRarity _rarity)
		{
			switch (_rarity)
			{
				case ShipPartRarity.Common:
					return CommonColor;
				case ShipPartRarity.Advanced:
					return AdvancedColor;
				case ShipPartRarity.Rare:
					return RareColor;
				case ShipPartRarity.Elite:
					return EliteColor;
				case ShipPartRarity.Unique:
					return UniqueColor;
				default:
					return UniqueColor;
			}
		}

		/// <summary>
		/// Unknown rarities get the Common name; each branch reads LocalizedText at call time.
		/// </summary>
		public string GetLocalizedName(ShipPartRarity _rarity)
		{
			switch (_rarity)
			{
				case ShipPartRarity.Common:
					return CommonName.LocalizedText;
				case ShipPartRarity.Advanced:
					return AdvancedName.LocalizedText;
				case ShipPartRarity.Rare:
					return RareName.LocalizedText;
				case ShipPartRarity.Elite:
					return EliteName.LocalizedText;
				case ShipPartRarity.Unique:
					return UniqueName.LocalizedText;
				default:
					return CommonName.LocalizedText;
			}
		}
	}
	
    [System.Serializable]
	public class FlyingChestGlobalConfig
	{
		public int UnlockSector;
		public float CooldownSeconds;
		public float CooldownVariation;
	}

	[System.Serializable]
	public class ObjectivesGlobalConfig
	{
		public int UnlockSector;
	}

	[System.Serializable]
	public class OfflineProgressionConfig
	{
		public int UnlockSector;
		public int MaxSkipableBosses;

		[Header("Notifications")]
		public int NotificationMinMinutes;
		public LocalizableTextProperty BossNotificationHeader;
		public LocalizableTextProperty BossNotificationHeaderIos;

		[Header("Boss 1")]
		public LocalizableTextProperty BossNotificationFight1;
		public LocalizableTextProperty BossNotificationNew1;

		[Header("Boss 2")]
		public int BossNotificationDelay2;
		public LocalizableTextProperty BossNotificationFight2;
		public LocalizableTextProperty BossNotificationNew2;

		[Header("Boss 3")]
		public int BossNotificationDelay3;
		public LocalizableTextProperty BossNotificationFight3;
		public LocalizableTextProperty BossNotificationNew3;

		[Header("Boss 4")]
		public int BossNotificationDelay4;
		public LocalizableTextProperty BossNotificationFight4;
		public LocalizableTextProperty BossNotificationNew4;

		[Header("Boss 5")]
		public int BossNotificationDelay5;
		public LocalizableTextProperty BossNotificationFight5;
		public LocalizableTextProperty BossNotificationNew5;

		[Header("Reward 1")]
		public int RewardNotificationDelay1;
		public LocalizableTextProperty RewardNotification1;

		[Header("Reward 2")]
		public int RewardNotificationDelay2;
		public LocalizableTextProperty RewardNotification2;

		[Header("Reward 3")]
		public int RewardNotificationDelay3;
		public LocalizableTextProperty RewardNotification3;

		[Header("Reward 4")]
		public int RewardNotificationDelay4;
		public LocalizableTextProperty RewardNotification4;

		[Header("Reward 5")]
		public int RewardNotificationDelay5;
		public LocalizableTextProperty RewardNotification5;
	}
	
	[System.Serializable]
	public class GameBotConfig
	{
		public float UpdateCycle;
		public float MonkeyTestDistance;
		public float TapTime;
	}
	
	[System.Serializable]
	public class AdPackageConfig
	{
		[Header("Crystal-Package")]
		public int CrystalUnlockSector;
		public float CrystalAmount;
		public int CrystalViewCount;
		public float TimeoutHours;

	}

	[System.Serializable]
	public class GlobalPromoConfig
	{
		public int UnlockSector;
	}

	[System.Serializable]
	public class GlobalShopConfig
	{
		public int HyperDrive_2m_Cost;
		public int BountyRush_x3_Cost;
		public int TimeWarp_24h_Cost;
	}

	[System.Serializable]
	public class FriendsConfig
	{
		public int MaxFriends;
		public int MaxInvitesPerDay;
		public int MaxDeletesPerDay;
	}

	[CreateAssetMenu(menuName = "AldeTor/Global")]
	public class GlobalConfig : ScriptableObject, ISanityCheck, IHasWeakReference
	{
		/// <summary>
		/// Cached by Instance after the first successful load; stays null if the asset is missing,
		/// so every later access tries the load again.
		/// </summary>
		private	static GlobalConfig			instance = null;
		
		/// <summary>
		/// Sections are created inline so each one is non-null even before deserialization fills
		/// it.
		/// </summary>
		public ChangelogConfig Changelog = new ChangelogConfig();

		public GlobalSectorConfig	SectorConfig = new GlobalSectorConfig();
		public DDriveConfig			DDrive = new DDriveConfig();
		public DailyRaffleGlobalConfig	DailyRaffle = new DailyRaffleGlobalConfig();
		public ShipFragmentConfig		ShipFragments = new ShipFragmentConfig();
		public FlyingChestGlobalConfig	FlyingChests = new FlyingChestGlobalConfig();
		public ObjectivesGlobalConfig	Objectives = new ObjectivesGlobalConfig();
		public OfflineProgressionConfig	OfflineProgression = new OfflineProgressionConfig();
		public GameBotConfig			GameBot	= new GameBotConfig();
		public AdPackageConfig			AdPackageConfig = new AdPackageConfig();
		public GlobalPromoConfig		PromoConfig = new GlobalPromoConfig();
		public GlobalShopConfig			ShopConfig = new GlobalShopConfig();
		public FriendsConfig			FriendsConfig = new FriendsConfig();

		public static GlobalConfig Instance
		{
			get
			{
				if (instance == null)
				{
					// Loads the asset at Resources path Config/Global; Resources.Load returns null
					// when no asset of that type is there.
					instance = Resources.Load<GlobalConfig>("Config/Global");
				}
				return instance;
			}
		}

		public bool DoSanityCheck()
		{
			bool ok = true;
			// An empty path loads every GlobalConfig under any Resources folder, so copies in
			// other folders are counted too.
			GlobalConfig[] configs = Resources.LoadAll<GlobalConfig>(string.Empty);
			if (configs.Length == 0)
			{
				ok = false;
				Debug.LogWarning("No Global Config found.");
			}
			// Zero and several assets are both failures; for duplicates each asset is logged with
			// itself as context so it can be selected from the console.
			if (configs.Length > 1)
			{
				ok = false;
				Debug.LogWarning("Found Multiple Global Configs. There should only be one.");
				for (int i = 0; i < configs.Length; i++)
				{
					Debug.LogWarning("Duplicate: ", configs[i]);
				}
			}
			return ok;
		}

		/// <summary>
		/// Only the changelog section contributes weak references.
		/// </summary>
		public List<IWeakReference> GetWeakReferences()
		{
			List<IWeakReference> ret = new List<IWeakReference>();
			ret.AddRange(Changelog.GetWeakReferences());
			return ret;
		}
	}
}
