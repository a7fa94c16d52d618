/*
 * Works out how much each game value is boosted, combining four sources. Permanent boost levels
 * come from the transaction database, can be overridden locally and can be raised by pending shop
 * offers. Temporary multiplicator boosts are kept only in memory. Timed consumable boosts keep
 * their time in the database, and premium doublers are database flags. A query type is mapped to
 * the boost types it covers through a static table; their contributions are summed and then
 * applied either additively or as a (1 + value) factor. InitCo must finish before the
 * permanent-boost methods are used, because it loads the configs they index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using aldetor.config;
using aldetor.savegame;
using aldetor.tracking;
using aldetor.transaction;

namespace aldetor
{
	public class BoostManager : ISaveGameDataManager
	{
		/// <summary>
		/// Created on the first read of Instance and kept for the rest of the run.
		/// </summary>
		private static BoostManager instance;

		// _______________________________________________________________

		[Serializable]
		public class SaveData_v01 : ISaveGameData
		{
			public Dictionary<BoostType, BoostEntry> NonPermanentBoosts = new Dictionary<BoostType, BoostEntry>();
			public Dictionary<BoostType, BoostEntry> PermanentBoosts = new Dictionary<BoostType, BoostEntry>();

			public override int Version{ get{ return 1; } }

			/// <summary>
			/// Passes no converter for an older layout, unlike every later Convert, which passes
			/// the previous version's Convert.
			/// </summary>
			public static SaveData_v01 Convert(object _obj)
			{ return SaveGameUtil.ConvertSaveGame<SaveData_v01>( _obj, null ); }
		}

		// _______________________________________________________________

		[Serializable]
		public class SaveData_v02 : ISaveGameData
		{
			public Dictionary<BoostType, BoostEntry> NonPermanentBoosts = new Dictionary<BoostType, BoostEntry>();
			public Dictionary<BoostType, BoostEntry> PermanentBoosts = new Dictionary<BoostType, BoostEntry>();
			/// <summary>
			/// Version 2 keeps the version 1 fields and adds the list of shop offers.
			/// </summary>
			public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();

			public override int Version{ get{ return 2; } }

			public static SaveData_v02 Convert (object _obj)
			{ return SaveGameUtil.ConvertSaveGame<SaveData_v02>( _obj, SaveData_v01.Convert ); }
		}

		// _______________________________________________________________

		[Serializable]
		public class SaveData_v03 : ISaveGameData
		{
			public Dictionary<BoostType, BoostEntry> NonPermanentBoosts = new Dictionary<BoostType, BoostEntry>();
			/// <summary>
			/// From version 3 on, a permanent boost is stored only as its level count instead of a
			/// BoostEntry.
			/// </summary>
			public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
			public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();
			
			public override int Version{ get{ return 3; } }
			
			/// <summary>
			/// Written by hand because the permanent boosts change shape. Null gives an empty
			/// object, and a v03 object is returned as the same instance. Anything else goes
			/// through the v02 chain first.
			/// </summary>
			public static SaveData_v03 Convert(object _obj)
			{
				if (_obj == null)
					return new SaveData_v03 ();
				
				if (_obj is SaveData_v03)
					return ( SaveData_v03 ) _obj;
				
				SaveData_v02 v02Data = SaveData_v02.Convert(_obj);
				
				if (v02Data != null) {
					SaveData_v03 v03Data = new SaveData_v03();
					// The v02 collections are assigned as they are, not copied, so both objects
					// share them.
					v03Data.NonPermanentBoosts = v02Data.NonPermanentBoosts;
					v03Data.ShopList = v02Data.ShopList;
					
					foreach (KeyValuePair<BoostType, BoostEntry> pair in v02Data.PermanentBoosts) {
						if (!v03Data.PermanentBoosts.ContainsKey(pair.Key)) {
							// Keeps only the level count and drops the summed Value; for example
							// {Value 0.3, Count 3} becomes 3.
							v03Data.PermanentBoosts.Add(pair.Key, pair.Value.Count);
						}
					}
					
					return v03Data;
				}
				
				// Reached only when the v02 conversion yields null.
				return new SaveData_v03 ();
			}
		}
		
		// _______________________________________________________________
		
		[Serializable]
		public class SaveData_v04 : ISaveGameDataV2
		{
			/// <summary>
			/// Version 4 drops NonPermanentBoosts and keeps only permanent levels and shop offers.
			/// </summary>
			public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
			public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();
			
			public override int Version{ get{ return 4; } }
			
			public static SaveData_v04 Convert(object _obj)
			{ return SaveGameUtil.ConvertSaveGame<SaveData_v04>( _obj, SaveData_v03.Convert ); }
		}

		// _______________________________________________________________
		
		[Serializable]
		public class SaveData_v05 : SaveGameDataV3
		{
			/// <summary>
			/// Same fields as version 4, but built on SaveGameDataV3.
			/// </summary>
			public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
			public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();
			
			public override int Version{ get{ return 5; } }
			
			public static SaveData_v05 Convert(object _obj)
			{ return SaveGameUtil.ConvertSaveGame<SaveData_v05>( _obj, SaveData_v04.Convert ); }
		}
		
		// _______________________________________________________________
		
		[Serializable]
		public class SaveData_v06 : SaveGameDataV3
		{
			public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
			public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();

			/// <summary>
			/// Version 6 adds timed boosts keyed by their temporary type.
			/// </summary>
			public Dictionary<TemporaryBoostType, TemporaryBoostEntry> TemporaryBoosts = new Dictionary<TemporaryBoostType, TemporaryBoostEntry>();

			public override int Version{ get{ return 6; } }
			
			public static SaveData_v06 Convert(object _obj)
			{ return SaveGameUtil.ConvertSaveGame<SaveData_v06>( _obj, SaveData_v05.Convert ); }
		}

		// ______________________________________________________________

		[Serializable]
		public class BoostEntry
		{
			/// <summary>
			/// Value holds the running sum of the added amounts, and Count holds how many additions
			/// are still counted; both are changed by the multiplicator methods below.
			/// </summary>
			public double Value;
			public int Count;
		}


		// ############# TEMPORARY BOOSTS ###################

		public enum TemporaryBoostType
		{
			Credits_x2,
			MGDamage_x2,
			HyperDrive,
		};

		[Serializable]
		public class TemporaryBoostEntry
		{
			public TemporaryBoostType Type;
			public double TimeLeft;
		}

		/// <summary>
		/// Pairs the timed boost that a consumable grants with its base duration, before any
		/// duration boost is applied.
		/// </summary>
		public struct ConsumableBoostLookup
		{
			public TemporaryBoostType Type;
			public TimeSpan Duration;
		}
		/// <summary>
		/// Filled once in the static constructor and only read afterwards.
		/// </summary>
		static private Dictionary<WalletManager.ConsumableItemType, ConsumableBoostLookup> consumableBoostLUT;
		
		// ############# TEMPORARY BOOSTS ###################

		private Dictionary<BoostType, int> permanentBoosts = new Dictionary<BoostType, int>();
		/// <summary>
		/// An entry here replaces the database level in GetPermanentBoostCount, even when it is
		/// lower. Entries stay until ClearOverridenPermanentBoost.
		/// </summary>
		private Dictionary<BoostType, int> overriddenPermanentBoosts = new Dictionary<BoostType, int>();

		/// <summary>
		/// Kept only in memory; no save method here writes it.
		/// </summary>
		private Dictionary<BoostType, BoostEntry> temporaryMultiplicatorBoosts = new Dictionary<BoostType, BoostEntry>();

		/// <summary>
		/// The reference is readonly, but InitCo clears the contents and refills them.
		/// </summary>
		private readonly Dictionary<TemporaryBoostType, TemporaryBoostConfig> temporaryBoostDefinitions = new Dictionary<TemporaryBoostType, TemporaryBoostConfig>();

		/// <summary>
		/// Stays null until the first config load in InitCo finishes.
		/// </summary>
		private PermanentBoostConfig[] permanentBoostDefinitions;

		/// <summary>
		/// Shop offers; GetShopList prunes this list and tops it up to six entries.
		/// </summary>
		private List<PermanentBoostShopEntry> shopEntries = new List<PermanentBoostShopEntry>();

		/// <summary>
		/// Keyed by type; when the config repeats a type, the first definition is kept.
		/// </summary>
		private Dictionary<BoostType, BoostDefinitionConfig> boostDefinitions = new Dictionary<BoostType, BoostDefinitionConfig>();

		/// <summary>
		/// Lists, for each query, the boost types that contribute to it. A query that is not listed
		/// matches no boost type at all.
		/// </summary>
		static readonly Dictionary<BoostQueryType, HashSet<BoostType>> lookup;

		static BoostManager()
		{
			// This local has the same name as the static field and is copied into it once all
			// entries are added.
			Dictionary<WalletManager.ConsumableItemType, ConsumableBoostLookup> consumableBoostLUT = new Dictionary<WalletManager.ConsumableItemType, ConsumableBoostLookup>();
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.Credits_x2_20min, new ConsumableBoostLookup { Type = TemporaryBoostType.Credits_x2, Duration = TimeSpan.FromMinutes(20.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.Credits_x2_4h, new ConsumableBoostLookup { Type = TemporaryBoostType.Credits_x2, Duration = TimeSpan.FromHours(4.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.Credits_x2_12h, new ConsumableBoostLookup { Type = TemporaryBoostType.Credits_x2, Duration = TimeSpan.FromHours(12.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.MG_Damage_x2_20min, new ConsumableBoostLookup { Type = TemporaryBoostType.MGDamage_x2, Duration = TimeSpan.FromMinutes(20.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.MG_Damage_x2_4h, new ConsumableBoostLookup { Type = TemporaryBoostType.MGDamage_x2, Duration = TimeSpan.FromHours(4.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.MG_Damage_x2_12h, new ConsumableBoostLookup { Type = TemporaryBoostType.MGDamage_x2, Duration = TimeSpan.FromHours(12.0) } );

			// HyperDrive durations are not extended later, unlike the credits and damage
			// durations.
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.HyperDrive_30sec, new ConsumableBoostLookup { Type = TemporaryBoostType.HyperDrive, Duration = TimeSpan.FromSeconds(30.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.HyperDrive_120sec, new ConsumableBoostLookup { Type = TemporaryBoostType.HyperDrive, Duration = TimeSpan.FromSeconds(120.0) } );
			consumableBoostLUT.Add( WalletManager.ConsumableItemType.HyperDrive_4min, new ConsumableBoostLookup { Type = TemporaryBoostType.HyperDrive, Duration = TimeSpan.FromMinutes(4.0) } );

			BoostManager.consumableBoostLUT = consumableBoostLUT;

			// BountyRushBoost feeds ability, hull and both weapon damage queries. WeaponDamageInc
			// feeds both machine gun and missile damage. CreditsDropInc feeds both credit queries.
			lookup = new Dictionary<BoostQueryType, HashSet<BoostType>>
			{
				{BoostQueryType.AbilityValue,     new HashSet<BoostType> {BoostType.AbilityValueInc, BoostType.BountyRushBoost}},
				{BoostQueryType.CreditsDrop,      new HashSet<BoostType> {BoostType.CreditsDropInc}},
				{BoostQueryType.CreditsDropLevel, new HashSet<BoostType> {BoostType.CreditsDropInc}},
				{BoostQueryType.DarkMatter,   new HashSet<BoostType> {BoostType.DarkMatterDropInc}},
				{BoostQueryType.Hull,               new HashSet<BoostType> {BoostType.HullInc, BoostType.BountyRushBoost}},
				{BoostQueryType.MachineGunDamage, new HashSet<BoostType> {BoostType.MachineGunDamageInc, BoostType.WeaponDamageInc, BoostType.BountyRushBoost}},
				{BoostQueryType.MachineGunSpeed,  new HashSet<BoostType> {BoostType.MachineGunSpeedInc}},
				{BoostQueryType.MissileDamage,    new HashSet<BoostType> {BoostType.MissileDamageInc, BoostType.WeaponDamageInc, BoostType.BountyRushBoost}},
			};

			// Several queries share one doubler. Bomb, laser, ion storm and projectile damage
			// appear here but not in lookup, so for them this class applies only the premium
			// doubling.
			premiumLUT = new Dictionary<BoostQueryType, PermanentPremiumBoostType>
			{
				{BoostQueryType.CreditsDrop, PermanentPremiumBoostType.CreditsDoubler},
				{BoostQueryType.CreditsDropLevel, PermanentPremiumBoostType.CreditsDoubler},

				{BoostQueryType.MachineGunDamage, PermanentPremiumBoostType.DamageDoubler},
				{BoostQueryType.MissileDamage, PermanentPremiumBoostType.DamageDoubler},
				{BoostQueryType.BombDamage, PermanentPremiumBoostType.DamageDoubler},

				{BoostQueryType.LaserAbilityDamage, PermanentPremiumBoostType.DamageDoubler},
				{BoostQueryType.IonStormDamage, PermanentPremiumBoostType.DamageDoubler},
				{BoostQueryType.ProjectileAbilityDamage, PermanentPremiumBoostType.DamageDoubler},

				{BoostQueryType.ChristmasEP2017, PermanentPremiumBoostType.ChristmasEPDoubler2017},
			};
		}

		// ______________________________________________________

		public event Action BoostsUpdated;

		/// <summary>
		/// Private, so the only instance is the one Instance creates.
		/// </summary>
		private BoostManager () {}

		// ______________________________________________________
		
		public static SaveData_v06 ConvertSaveGame (object _obj)
		{ return SaveData_v06.Convert( _obj ); }

		// ______________________________________________________

		private SaveGameDataV3 getSaveGame()
		{
			return null;
		}

		// ______________________________________________________

		private void saveState()
		{
		}

		// ______________________________________________________

		public bool supportsRefresh()
		{
			return true;
		}

		public void RefreshData()
		{
			restoreState();
		}
		
		// ______________________________________________________

		public void SaveData()
		{
			saveState();
		}
		
		// ______________________________________________________

		public void restoreState()
		{
		}

		// ______________________________________________________

		public void TryMigrateState()
		{
			// The file is marked deleted only after CanApply accepted and the transaction was applied.
			if (!TransactionDBManager.Instance.Statistics.migration.IsMigrated( "BOO" )
			    && SaveGameUtil.ExistsFile( "BOO" ))
			{
				SaveGameDataV3 data = SaveGameManager.Instance.GetState( this );
				// Running the state through the converter means even an old layout yields v06
				// PermanentBoosts, whose levels are copied one by one into the transaction.
				SaveData_v06 convertedV06Data = ConvertSaveGame( data );
				
				MigrateBoostsTransaction tx01 = new MigrateBoostsTransaction();
				
				foreach (KeyValuePair<BoostType, int> pair in convertedV06Data.PermanentBoosts)
				{
					tx01.SetBoost( pair.Key, pair.Value );
				}

				if (TransactionDBManager.Instance.CanApply( tx01 ))
				{
					TransactionDBManager.Instance.ApplyTransaction( tx01 );
					SaveGameUtil.MarkFileDeleted( "BOO" );
				}
			}
		}

		// ##########################################
		//          SETTERS
		// ##########################################

		public static BoostManager Instance
		{
			// Creates the instance on first access; later reads return the same object.
			get
			{
				if(instance == null)
					instance = new BoostManager ();
				return instance;
			}
		}
	
		public void SetPermanentBoostCount( BoostType _type, int _count )
		{
		}
		
		/// <summary>
		/// Inserts the override or replaces an existing one for the same type.
		/// </summary>
		public void OverridePermanentBoost( BoostType _type, int _val )
		{
			if (overriddenPermanentBoosts.ContainsKey( _type ))
				overriddenPermanentBoosts[ _type ] = _val;
			else
				overriddenPermanentBoosts.Add( _type, _val );
		}

		public void ClearOverridenPermanentBoost()
		{
			overriddenPermanentBoosts.Clear();
		}

		// ##########################################
		//          PERMANENT BOOSTS
		// ##########################################

		public int GetPermanentBoostCount( BoostType _type, bool _withShop = true )
		{
			// The level is decided in a fixed order: the database level, then any override
			// replacing it, then, with _withShop, the highest matching shop offer if that is
			// higher. Example: database 3 and override 5 give 5; a shop offer of 6 raises it to 6
			// only when _withShop is true.
			int boostLevel = TransactionDBManager.Instance.ShipData.boosts.GetPermanentBoost( _type );

			if (overriddenPermanentBoosts.ContainsKey( _type ))
				boostLevel = overriddenPermanentBoosts[ _type ];

			if (_withShop)
			{
				for (int i=0; i < shopEntries.Count; i++)
				{
					PermanentBoostShopEntry entry = shopEntries[ i ];
					if (entry.Type == _type && entry.CountingNumber > boostLevel)
					{
						boostLevel = entry.CountingNumber;
					}
				}
			}

			return boostLevel;
		}

		public double GetPermanentBoostValue (BoostQueryType _query)
		{
			double res = 0;

			// Walks every BoostType and keeps those the query covers. For each one it sums the
			// config value for every level from 1 to the owned count, so level 3 adds
			// CalculateValue(1), (2) and (3). Shop offers are excluded by passing false.
			foreach (BoostType type in Enum.GetValues( typeof(BoostType) ))
			{
				if (matchesQuery( _query, type ))
				{
					PermanentBoostConfig config = GetPermanentBoostConfigByType( type );
					int n = GetPermanentBoostCount( type, false );

					for (int i=1; i <= n; i++)
					{
						res += config.Value.CalculateValue( i );
					}
				}
			}

			return res;
		}

		// ##########################################
		//     TEMPORARY BOOSTS WITH MULTIPLICATOR
		// ##########################################
		 
		public double GetTemporaryBoostValue(BoostQueryType _query)
		{
			// Sums the Values of all in-memory entries the query covers; 0 when none match.
			double res = 0.0f;
			
			foreach (var pair in temporaryMultiplicatorBoosts)
			{
				if (matchesQuery( _query, pair.Key ) )
				{ res += pair.Value.Value; }
			}

			return res;
		}
		
		/// <summary>
		/// Accumulates rather than replaces: adding 0.5 twice gives Value 1.0 and Count 2.
		/// Subscribers are notified after each call.
		/// </summary>
		public void AddTemporaryMultiplicatorBoost(BoostType _type, double _val)
		{
			if (!temporaryMultiplicatorBoosts.ContainsKey( _type ))
			{ temporaryMultiplicatorBoosts.Add( _type, new BoostEntry { Value = 0, Count = 0 } ); }

			temporaryMultiplicatorBoosts[ _type ].Value += _val;
			temporaryMultiplicatorBoosts[ _type ].Count++;

			NotifyUpdatedBoosts();
		}

		/// <summary>
		/// Discards any earlier sum and count, leaving exactly one contribution of _val.
		/// </summary>
		public void SetTemporaryMultiplicatorBoost(BoostType _type, double _val)
		{
			if (!temporaryMultiplicatorBoosts.ContainsKey( _type ))
			{ temporaryMultiplicatorBoosts.Add( _type, new BoostEntry { Value = 0, Count = 0 } ); }

			temporaryMultiplicatorBoosts[ _type ].Value = _val;
			temporaryMultiplicatorBoosts[ _type ].Count = 1;
			
			NotifyUpdatedBoosts();
		}
		
		/// <summary>
		/// Notifies subscribers even when no entry existed.
		/// </summary>
		public void ClearTemporaryMultiplicatorBoost( BoostType _type )
		{
			if (temporaryMultiplicatorBoosts.ContainsKey( _type ))
			{ temporaryMultiplicatorBoosts.Remove( _type ); }

			NotifyUpdatedBoosts();
		}
		
		/// <summary>
		/// Undoes one Add. The entry is kept even when Count reaches zero, and subscribers are
		/// notified only if the entry existed.
		/// </summary>
		public void RemoveTemporaryMultiplicatorBoost( BoostType _type, double _val )
		{
			if (temporaryMultiplicatorBoosts.ContainsKey( _type ))
			{
				temporaryMultiplicatorBoosts[ _type ].Value -= _val;
				temporaryMultiplicatorBoosts[ _type ].Count--;

				NotifyUpdatedBoosts();
			}
		}

		public double GetTemporaryBoostMultiplicator(BoostQueryType _query)
		{
			// Starts at 1 and adds the same sum as GetTemporaryBoostValue, so the result always
			// equals 1 plus that value; a sum of 0.5 gives 1.5.
			double res = 1.0f;
			
			foreach (var pair in temporaryMultiplicatorBoosts)
			{
				if (matchesQuery( _query, pair.Key ) )
				{ res += pair.Value.Value; }
			}
			
			return res;
		}

		public bool HasTemporaryBoost(BoostQueryType _queryType)
		{
			foreach (var pair in temporaryMultiplicatorBoosts)
			{
				// Needs Count above zero, so an entry that Remove has brought down to zero does
				// not count as active.
				if (matchesQuery( _queryType, pair.Key ) && pair.Value.Count > 0)
				{ return true; }	
			}
			
			return false;
		}
		
		/// <summary>
		/// Drops every multiplicator boost at once and notifies subscribers a single time.
		/// </summary>
		public void ResetTemporaryBoosts()
		{
			temporaryMultiplicatorBoosts.Clear();
			NotifyUpdatedBoosts();
		}

		// __________________________________________________
		
		public bool LookupConsumbaleBoostTypeAndDuration(WalletManager.ConsumableItemType _consumableType, out TemporaryBoostType _boostType, out TimeSpan _duration)
		{
			// Credit and machine gun damage durations are stretched through BoostHelper with their
			// own time queries; HyperDrive keeps its base length. For an unknown consumable, both
			// out values still have to be assigned, so Zero and Credits_x2 are returned with
			// false, and callers should check the result first.
			if (consumableBoostLUT.ContainsKey( _consumableType ))
			{
				_boostType = consumableBoostLUT[ _consumableType ].Type;
				_duration = consumableBoostLUT[ _consumableType ].Duration;

				if (_boostType == TemporaryBoostType.Credits_x2)
				{
					double _durationSeconds = BoostHelper.CalculateBoostedValue( _duration.TotalSeconds, BoostQueryType.DoubleCreditTime );
					_duration = TimeSpan.FromSeconds( _durationSeconds );
				}
				else if (_boostType == TemporaryBoostType.MGDamage_x2)
				{
					double _durationSeconds = BoostHelper.CalculateBoostedValue( _duration.TotalSeconds, BoostQueryType.DoubleDamageTime );
					_duration = TimeSpan.FromSeconds( _durationSeconds );
				}

				return true;
			}
			
			_duration = TimeSpan.Zero;
			_boostType = TemporaryBoostType.Credits_x2;

			return false;
		}

		/// <summary>
		/// Null until InitCo has loaded the temporary configs, or when the config has no such type.
		/// </summary>
		public TemporaryBoostConfig GetConfig(TemporaryBoostType _type)
		{
			if (temporaryBoostDefinitions.ContainsKey( _type ))
				return temporaryBoostDefinitions[ _type ];
			
			return null;
		}

		public double GetRemainingTime(TemporaryBoostType _type)
		{
			// Subtracts the elapsed game time from the stored boost time and clamps at zero. A
			// stored 1000 with 940 passed leaves 60; with 1200 passed it gives 0.
			double timeLeft = TransactionDBManager.Instance.ShipData.boosts.GetTemporaryBoostTime( _type ) - BrabeMexGameDBService.Instance.TimePassed;
			
			if (timeLeft > 0.0)
			{ return timeLeft; }
			
			return 0.0;
		}

		// ##########################################
		//          TEMPORARY BOOSTS V2
		// ##########################################
		
		public double GetTemporaryBoostV2Value(BoostQueryType _query)
		{
			// A running credits timer yields 1.0, which CalculateTemporaryBoostsV2 turns into a
			// factor of 2.
			if(_query == BoostQueryType.CreditsDrop || _query == BoostQueryType.CreditsDropLevel) 
			{
				if(GetRemainingTime(TemporaryBoostType.Credits_x2) > 0.0) 
				{
					return 1.0;
				}
			}
			
			// Only machine gun damage is covered; missile damage gets no timed boost here.
			if(_query == BoostQueryType.MachineGunDamage) 
			{
				if(GetRemainingTime(TemporaryBoostType.MGDamage_x2) > 0.0) 
				{
					return 1.0;
				}
			}
			
			return 0.0;
		}
		
		// ##########################################
		//  THE LOOKUP OF BOOST TYPES AND QUERY TYPES
		// ##########################################
		private bool matchesQuery(BoostQueryType _query, BoostType _type)
		{
			// The ContainsKey check lets queries missing from lookup simply report no match.
			return lookup.ContainsKey(_query) && lookup[ _query ].Contains(_type);
		}
		
		// ##########################################
		//          PREMIUM BOOSTS
		// ##########################################

		public bool HasPremiumBoost(PermanentPremiumBoostType _type)
		{
			return TransactionDBManager.Instance.ShipData.boosts.HasPremiumBoost( _type );
		}

		private static readonly Dictionary<BoostQueryType, PermanentPremiumBoostType> premiumLUT;

		/// <summary>
		/// The flag must exist and be true. Every listed doubler multiplies by 2.0, so 150 credits
		/// become 300; any other query, or a missing or false flag, returns _orig unchanged.
		/// </summary>
		public double CalculatePremiumBoosts (double _orig, BoostQueryType _query)
		{
			if (premiumLUT.ContainsKey( _query ))
			{
				PermanentPremiumBoostType boostType = premiumLUT[ _query ];
				Dictionary<PermanentPremiumBoostType, bool> boosts = TransactionDBManager.Instance.ShipData.boosts.PremiumBoosts;
				
				if (boosts.ContainsKey(boostType) && boosts[boostType])
				{
					if (boostType == PermanentPremiumBoostType.CreditsDoubler)
					{ return _orig * 2.0; }
					
					else if (boostType == PermanentPremiumBoostType.DamageDoubler)
					{ return _orig * 2.0; }

					else if (boostType == PermanentPremiumBoostType.ChristmasEPDoubler2017)
					{ return _orig * 2.0; }
				}
			}

			return _orig;
		}

		// ##########################################
		//          INITIALIZATION
		// ##########################################

		public IEnumerator InitCo ()
		{
			// Loads the three config sets one after another, waiting for the end of a frame
			// between loads so the work is spread over several frames.
			AsyncConfigLoader<PermanentBoostConfig> permananentBoostLoader = new AsyncConfigLoader<PermanentBoostConfig>();
			yield return permananentBoostLoader.LoadCo();
			
			permanentBoostDefinitions = permananentBoostLoader.Data;
			
			yield return new WaitForEndOfFrame();
			AsyncConfigLoader<BoostDefinitionConfig> boostDefinitionLoader = new AsyncConfigLoader<BoostDefinitionConfig>();
			yield return boostDefinitionLoader.LoadCo();
			
			BoostDefinitionConfig[] definitions = boostDefinitionLoader.Data;
			
			for (int i=0; i < definitions.Length; i++)
			{
				// A repeated type in the definition config is skipped, so the first one wins.
				if (!boostDefinitions.ContainsKey( definitions[ i ].Type ))
				{ boostDefinitions.Add( definitions[ i ].Type, definitions[ i ] ); }
			}
			
			yield return new WaitForEndOfFrame();
			AsyncConfigLoader<TemporaryBoostConfig> temporaryBoostLoader = new AsyncConfigLoader<TemporaryBoostConfig>();
			yield return temporaryBoostLoader.LoadCo();
			
			// Cleared before filling so that a second InitCo run does not reuse old entries. A
			// repeated type in the temporary configs makes Dictionary.Add throw.
			temporaryBoostDefinitions.Clear();

			for (int i=0; i < temporaryBoostLoader.Data.Length; i++)
			{
				TemporaryBoostConfig definition = temporaryBoostLoader.Data[ i ];
				temporaryBoostDefinitions.Add( definition.Type, definition );
			}
			
			restoreState();
			
			// Registered only after the configs are in place, so saveState runs when the save
			// manager suspends.
			SaveGameManager.Instance.AddSuspendCallback( saveState );
		}
		
		// ______________________________________________________

		public void NotifyUpdatedBoosts()
		{
			// The null check avoids invoking the event when nobody has subscribed.
			if (BoostsUpdated != null)
			{ BoostsUpdated(); }
		}
		
		// ##########################################
		//          GETTER
		// ##########################################
		
		public PermanentBoostConfig GetPermanentBoostConfigByType(BoostType _type)
		{
			// Linear search that returns the first config with the type; null when none matches.
			for (int i=0; i < permanentBoostDefinitions.Length; i++)
			{
				if (permanentBoostDefinitions[ i ].Type == _type)
				{ return permanentBoostDefinitions[ i ]; }
			}

			return null;
		}

		public double CalculatePermanentBoosts (double _origin, BoostQueryType _query, StringBuilder _debug = null)
		{
			double boostValue = GetPermanentBoostValue( _query );
			
			if (_debug != null)
			{ _debug.AppendLine( "## Perma Boost Value: " + boostValue ); }
			
			// Additive queries add the raw sum; the others scale by it. With an origin of 100 and
			// a sum of 0.25, the results are 100.25 and 125.
			if (_query.isAdditive())
			{ return _origin + boostValue; }

			return _origin * ( 1 + boostValue );
		}

		public double CalculateTemporaryBoosts (double _origin, BoostQueryType _query, StringBuilder _debug = null)
		{
			double boostValue = GetTemporaryBoostValue( _query );
			
			if (_debug != null)
			{ _debug.AppendLine( "## Temp v1 Boost Value: " + boostValue ); }
			
			// Same split as the permanent version, but using the in-memory multiplicator sum.
			if (_query.isAdditive())
			{ return _origin + boostValue; }
			
			return _origin * ( 1 + boostValue );
		}

		public double CalculateTemporaryBoostsV2 (double _origin, BoostQueryType _query, StringBuilder _debug = null)
		{
			double boostValue = GetTemporaryBoostV2Value( _query );
			
			if (_debug != null)
			{ _debug.AppendLine( "## Temp v2 Boost Value: " + boostValue ); }
			
			// Always multiplicative: 100 becomes 200 while a matching timer runs and stays 100
			// otherwise.
			return _origin * ( 1 + boostValue );
		}
		
		/// <summary>
		/// Returns the sum or factor itself, without an origin value.
		/// </summary>
		public double GetBoostedValue(BoostQueryType _queryType, bool _permanentOnly)
		{
			if (_queryType.isAdditive())
			{
				double result = 0;

				result += GetPermanentBoostValue( _queryType );

				if (!_permanentOnly)
				{
					result += GetTemporaryBoostValue( _queryType );
				}

				return result;
			}
			else
			{
				// Non-additive result: (1 + permanent + temporary) × (1 + temporary). With
				// permanent 0.2 and temporary 0.5 this is 1.7 × 1.5 = 2.55. With _permanentOnly it
				// is just 1.2.
				double result = 1;

				result += GetPermanentBoostValue( _queryType );

				if (!_permanentOnly)
				{
					result += GetTemporaryBoostValue( _queryType );
					result *= GetTemporaryBoostMultiplicator( _queryType );
				}

				return result;
			}
		}
		
		public BoostDefinitionConfig GetBoostDefinitionByType(BoostType _type)
		{
			// Null until InitCo has loaded definitions, or when the type is not defined.
			if (boostDefinitions.ContainsKey( _type ))
				return boostDefinitions[ _type ];
			
			return null;
		}

		// ##########################################
		//          SHOP STUFF
		// ##########################################
		
		public void ClearShopList()
		{
			shopEntries.Clear();
		}

		public List<PermanentBoostShopEntry> GetShopList()
		{
			// Walks backwards so that RemoveAt does not shift entries that are still to be
			// checked. An offer is dropped when it is null or its level is already owned, ignoring
			// the shop.
			for (int i = shopEntries.Count - 1; i >= 0; i--)
			{
				if (shopEntries [i] == null || shopEntries [i].CountingNumber <= GetPermanentBoostCount( shopEntries [i].Type, false ))
				{
					shopEntries.RemoveAt( i );
				}
			}

			// Refills the list up to six offers.
			while (shopEntries.Count < 6)
			{
				PermanentBoostShopEntry entry = GetRandomPermanentBoost();
				shopEntries.Add( entry );
			}

			return shopEntries;
		}

		/// <summary>
		/// Replaces the bought offer in the same slot, so the other offers keep their positions;
		/// _idx must be a valid index.
		/// </summary>
		public PermanentBoostShopEntry OnPremanentBoostBought (int _idx)
		{
			shopEntries.RemoveAt( _idx );
			
			PermanentBoostShopEntry entry = GetRandomPermanentBoost();
			shopEntries.Insert( _idx, entry );

			return entry;
		}

		public PermanentBoostShopEntry GetRandomPermanentBoost ()
		{
			// An entry is eligible when its Conditions accept a null argument.
			List<PermanentBoostConfig> eligibleEntries = new List<PermanentBoostConfig>();

			float accumulatedChance = 0.0f;

			if (permanentBoostDefinitions != null)
			{
				for (int i=0; i < permanentBoostDefinitions.Length; i++)
				{
					PermanentBoostConfig config = permanentBoostDefinitions[ i ];
	
					if (config.Conditions.Evaluate( null ))
					{
						eligibleEntries.Add( config );
						accumulatedChance += config.Chance;
					}
				}
			}

			List<PermanentBoostShopEntry> permanentBoostLibrary = new List<PermanentBoostShopEntry>();

			for (int i=0; i < eligibleEntries.Count; i++)
			{
				PermanentBoostConfig config = eligibleEntries [i];

				PermanentBoostShopEntry entry = new PermanentBoostShopEntry ();
				entry.Type = config.Type;

				// Counts with the shop included, so when a level is already offered, the new offer
				// is the level after it: owning 2 with 3 on offer gives 4.
				int count = GetPermanentBoostCount( entry.Type ) + 1;
				entry.CountingNumber = count;
				
				permanentBoostLibrary.Add( entry );
			}

			// Sorted by ascending Cost, so the cheapest eligible offer is returned, not a random
			// one.
			permanentBoostLibrary.Sort( delegate(PermanentBoostShopEntry _a, PermanentBoostShopEntry _b) {
				return _a.Cost.CompareTo( _b.Cost );
			} );

			if (permanentBoostLibrary.Count > 0)
			{ return permanentBoostLibrary[ 0 ]; }

			// Null when no definitions are loaded or none are eligible.
			return null;
		}
		
		// ############### TRACKING ###############
		
		
		public List<PermanantBoostEntry> GetPermanantBoostTrackingData()
		{
			List<PermanantBoostEntry> dataResult = new List<PermanantBoostEntry>();
			
			// Reports the stored database levels only; overrides and shop offers are not included.
			foreach (KeyValuePair<BoostType, int> pair in TransactionDBManager.Instance.ShipData.boosts.PermanentBoosts)
			{
				dataResult.Add( new PermanantBoostEntry { type = pair.Key, level = pair.Value });
			}
			
			return dataResult;
		}

		// ############### CALCULATE DARK MATTER NEEDED ###############

		public void SaveState ()
		{
			saveState();
		}

		private Dictionary<BoostType, int> getCurrentBoostsInventory ()
		{
			Dictionary<BoostType, int> inventory = new Dictionary<BoostType, int>();
			
			// Includes only configs whose Conditions currently accept null, with levels counted
			// without the shop. A repeated type in the configs makes Add throw.
			for (int i=0; i < permanentBoostDefinitions.Length; i++)
			{
				PermanentBoostConfig config = permanentBoostDefinitions[ i ];
				
				if (config.Conditions.Evaluate( null ))
				{
					int val = GetPermanentBoostCount( config.Type, false );
					inventory.Add( config.Type, val );
				}
			}

			return inventory;
		}

		private void getCheapestNextBoost (Dictionary<BoostType, int> _inventory, out BoostType _type, out double _cost)
		{
			// When no config is eligible, the caller gets MachineGunDamageInc with a cost of -1.
			BoostType cheapestBoost = BoostType.MachineGunDamageInc;
			double cheapestCost = -1;

			for (int i=0; i < permanentBoostDefinitions.Length; i++)
			{
				PermanentBoostConfig config = permanentBoostDefinitions[ i ];
				
				if (config.Conditions.Evaluate( null ))
				{
					// Looks up the type in the inventory, which getCurrentBoostsInventory builds
					// from the same eligibility test, then prices the next level.
					double potentialCost = config.Cost.CalculateValue( _inventory[ config.Type ] + 1 );
					
					// A strictly lower cost is needed to replace the current pick, so on a tie the
					// earlier config wins.
					if (cheapestCost < 0 || cheapestCost > potentialCost)
					{
						cheapestCost = potentialCost;
						cheapestBoost = config.Type;
					}
				}
			}
			
			_type = cheapestBoost;
			_cost = cheapestCost;
		}

		/// <summary>
		/// Works in two phases on a copy of the levels. First it spends the current dark matter on
		/// the cheapest next levels. Then it sums what the next _count cheapest levels would cost.
		/// Example: with 50 available and next costs of 20, then 25, then 30, it buys 20 and 25,
		/// leaving 5, and stops at 30. With _count 2 it then returns 30 plus the next cheapest cost
		/// after that.
		/// </summary>
		public double GetDarkMatterAmountForPackages (int _count)
		{
			Dictionary<BoostType, int> inventory = getCurrentBoostsInventory ();
			double darkMatterAmount = WalletManager.Instance.DarkMatter;

			// Simulate affordable boosts
			for (int j=0; j <= 100; j++)
			{
				BoostType cheapestBoost;
				double cheapestCost;
				getCheapestNextBoost( inventory, out cheapestBoost, out cheapestCost );

				if (darkMatterAmount >= cheapestCost)
				{
					darkMatterAmount -= cheapestCost;

					if (inventory.ContainsKey( cheapestBoost ))
					{ inventory[ cheapestBoost ]++; }
					else
					{ inventory.Add( cheapestBoost, 1 ); }
				}
				else
				{ break; }
			}

			// Simulate cheapest upgrades given by count
			double result = 0;

			// The second phase does not check affordability; each cheapest cost is added and its
			// level raised so that the following pick moves on.
			for (int i=0; i < _count; i++)
			{
				BoostType cheapestBoost;
				double cheapestCost;
				getCheapestNextBoost( inventory, out cheapestBoost, out cheapestCost );

				result += cheapestCost;

				if (inventory.ContainsKey( cheapestBoost ))
				{ inventory[ cheapestBoost ]++; }
				else
				{ inventory.Add( cheapestBoost, 1 ); }
			}

			return result;
		}
	}
}
