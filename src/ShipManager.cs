/*
 * Holds a single shared ShipManager that answers questions about the player's ship: property
 * levels, their values and upgrade costs, fragments, assigned parts and color styles, part-based
 * boosts and a cached damage-per-second figure. Most reads go to
 * TransactionDBManager.Instance.ShipData, but session-only override dictionaries are checked first
 * and are never written back. Values come from configs through PlayerShipConfigManager and are
 * then adjusted through BoostManager or BoostHelper. A legacy "SHIP" save is read through a chain
 * of versioned SaveData classes, from v01 up to v10, and replayed into a MigrateShipTransaction.
 * InitCo must run before ShipConfig is non-null and before boost updates start invalidating the
 * DPS cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using aldetor.tracking;
using aldetor.savegame;
using aldetor.config;
using aldetor.transaction;
using aldetor.ui;

namespace aldetor
{
	public class ShipManager : ISaveGameDataManager
	{
		/// <summary>
		/// Created on the first read of Instance and reused after that; the private constructor
		/// leaves no other way to get one.
		/// </summary>
		static ShipManager instance;
		/// <summary>
		/// Changed only through SetUpgradeFactor; until then it holds the enum's zero value.
		/// </summary>
		UpgradeMultiplierSelection.MultiplierType upgradeFactor;

		/// <summary>
		/// Session-only level overrides, keyed by property. GetLevel returns them before looking at
		/// stored upgrades or at the derived hull level.
		/// </summary>
		Dictionary<ShipPropertyType, int> overwrittenShipPropertyValues = new Dictionary<ShipPropertyType, int>();
		/// <summary>
		/// Session-only fragment counts. They replace the stored count in GetCollectedFragments but
		/// do not change CollectedFragments.
		/// </summary>
		Dictionary<string, int> overwrittenFragments = new Dictionary<string, int>();
		/// <summary>
		/// Part and style overrides, read by GetAssignedShipPart and GetAssignedColorStyle and
		/// cleared together by ClearOverriddenShipParts.
		/// </summary>
		Dictionary<ShipPartType, string> overwrittenShipParts = new Dictionary<ShipPartType, string>();
		Dictionary<ShipPartType, ShipColorStyle> overwrittenShipStyles = new Dictionary<ShipPartType, ShipColorStyle>();

		/// <summary>
		/// Stays null until InitCo has loaded the Phoenix asset from Resources.
		/// </summary>
		PlayerShipConfig playerShipConfig;
		/// <summary>
		/// Maps an ability slot index to an ability id. ensureSingleAbilityAssignments sets the
		/// value to null for any slot that repeats an id.
		/// </summary>
		Dictionary<int, string> assignedAbilities = new Dictionary<int, string>();
		Dictionary<string, bool> seenAbilities = new Dictionary<string, bool>();
		/// <summary>
		/// Cached result of updateDps. It starts dirty, so the first read of CurrentDPS always
		/// computes it.
		/// </summary>
		double dps;
		bool dpsDirty = true;

		ShipManager()
		{

		}

		public static ShipManager Instance
		{
			get
			{
				if (ShipManager.instance == null)
				{
					ShipManager.instance = new ShipManager();
				}
				return ShipManager.instance;
			}
		}

		/// <summary>
		/// Runs any supported save object through the full converter chain, so the caller always
		/// gets the v10 shape.
		/// </summary>
		public static SaveData_v10 ConvertSaveGame(object _obj)
		{
			return SaveData_v10.Convert(_obj);
		}

		void restoreState()
		{

		}

		#region ISaveGameDataManager implementation
		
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

		private SaveGameDataV3 getSaveGame()
		{
			return null;
		}

		private void saveState()
		{

		}

		/// <summary>
		/// Runs only while migration of "SHIP" is not yet recorded and the legacy file still
		/// exists. The file is converted to v10, so a file of any older version gives the same set
		/// of dictionaries to copy. Its data is then copied into a single transaction.
		/// </summary>
		public void TryMigrateState()
		{
			if (!TransactionDBManager.Instance.Statistics.migration.IsMigrated("SHIP") &&
			    SaveGameUtil.ExistsFile("SHIP"))
			{
				var save = SaveGameManager.Instance.GetState(this);
				// Lower versions are filled in by each Convert along the chain. Any dictionary
				// missing from the file keeps the empty or default value set by its constructor.
				var saveData = SaveData_v10.Convert(save);

				var migrateTransaction = new MigrateShipTransaction();
				foreach(var kvp in saveData.AssignedAbilities)
				{
					migrateTransaction.SetTech(kvp.Key, kvp.Value);
				}

				foreach(var kvp in saveData.SeenAbilities)
				{
					// Only abilities stored as seen (true) are replayed; entries with false are
					// left out of the transaction.
					if (kvp.Value)
					{
						migrateTransaction.AddSeenTech(kvp.Key);
					}
				}

				foreach(var kvp in saveData.PropertyLevels)
				{
					migrateTransaction.SetShipUpgrade(kvp.Key, kvp.Value);
				}

				foreach(var kvp in saveData.ShipFragments)
				{
					migrateTransaction.SetFragment(kvp.Key, kvp.Value);
				}

				foreach(var kvp in saveData.SeenShipParts)
				{
					migrateTransaction.SetSeenShipPart(kvp.Key, kvp.Value);
				}

				foreach(var kvp in saveData.SelectedShipParts)
				{
					migrateTransaction.SetSelectedShipPart(kvp.Key, kvp.Value);
				}

				foreach(var kvp in saveData.SelectedColorStyle)
				{
					migrateTransaction.SetSelectedShipStyle(kvp.Key, kvp.Value);
				}

				// The old file is marked deleted only once the transaction is applied.
				if(TransactionDBManager.Instance.CanApply(migrateTransaction))
				{
					// When CanApply refuses the transaction, nothing is applied and the legacy
					// file stays in place.
					TransactionDBManager.Instance.ApplyTransaction(migrateTransaction);
					SaveGameUtil.MarkFileDeleted("SHIP");
				}
			}
		}

		#region SaveData_v01
		/// <summary>
		/// The oldest save shape. Its fields are lower-case, and it is the only version that stores
		/// abilityLevels keyed by ShipAbilityType.
		/// </summary>
		[Serializable]
		public class SaveData_v01 : ISaveGameData
		{
			public SaveData_v01()
			{
				// Default starting levels, the same in every version: Hull 1, Missile 1,
				// MachineGun 0, Abilities 1.
				propertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				abilityLevels = new Dictionary<ShipAbilityType, int>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 1; }
			}
			#endregion
			
			public static SaveData_v01 Convert(object _obj)
			{
				// Passes null where later versions pass the previous Convert, so v01 ends the
				// converter chain.
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}
			
			public Dictionary<ShipPropertyType, int> propertyLevels;
			public Dictionary<ShipAbilityType, int> abilityLevels;
		}
		#endregion
		
		#region SaveData_v02
		[Serializable]
		public class SaveData_v02 : ISaveGameData
		{
			public SaveData_v02()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 2; }
			}
			#endregion
			
			/// <summary>
			/// An object that is already v02 is returned unchanged. Otherwise the v01 result is
			/// read and only propertyLevels is carried over; abilityLevels is not.
			/// AssignedAbilities stays empty, and when the v01 result is null the defaults from the
			/// constructor remain.
			/// </summary>
			public static SaveData_v02 Convert(object _obj)
			{
				if (_obj is SaveData_v02)
				{
					return (SaveData_v02)_obj;
				}
				var old = SaveData_v01.Convert(_obj);
				var newData = new SaveData_v02();
				if (old != null)
				{
					newData.PropertyLevels = old.propertyLevels;
				}
				
				return newData;
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
		}
		#endregion

		#region SaveData_v03
		[Serializable]
		public class SaveData_v03 : ISaveGameData
		{
			public SaveData_v03()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 3; }
			}
			#endregion
			
			/// <summary>
			/// Hands SaveData_v02.Convert to ConvertSaveGame as the converter for the previous
			/// version. v04 through v07 and v09 repeat this pattern, each pointing one version
			/// back.
			/// </summary>
			public static SaveData_v03 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
		}
		#endregion
		
		#region SaveData_v04
		/// <summary>
		/// Same fields as v03; only the base interface changes, to ISaveGameDataV2, and from v05 on
		/// the base is SaveGameDataV3.
		/// </summary>
		[Serializable]
		public class SaveData_v04 : ISaveGameDataV2
		{
			public SaveData_v04()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 4; }
			}
			#endregion
			
			public static SaveData_v04 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
		}
		#endregion
		
		#region SaveData_v05
		[Serializable]
		public class SaveData_v05 : SaveGameDataV3
		{
			public SaveData_v05()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 5; }
			}
			#endregion
			
			public static SaveData_v05 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
		}
		#endregion
		
		#region SaveData_v06
		/// <summary>
		/// Adds the selected part per part type and a single color style for the whole ship, which
		/// defaults to Yellow.
		/// </summary>
		[Serializable]
		public class SaveData_v06 : SaveGameDataV3
		{
			public SaveData_v06()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = ShipColorStyle.Yellow;
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 6; }
			}
			#endregion
			
			public static SaveData_v06 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v06>(_obj, SaveData_v05.Convert);
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<ShipPartType,string> SelectedShipParts;
			public ShipColorStyle SelectedColorStyle;
		}
		#endregion
		
		#region SaveData_v07
		/// <summary>
		/// Adds collected fragment counts keyed by part id.
		/// </summary>
		[Serializable]
		public class SaveData_v07 : SaveGameDataV3
		{
			public SaveData_v07()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = ShipColorStyle.Yellow;
				ShipFragments = new Dictionary<string, int>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 7; }
			}
			#endregion
			
			public static SaveData_v07 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v07>(_obj, SaveData_v06.Convert);
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<ShipPartType,string> SelectedShipParts;
			public ShipColorStyle SelectedColorStyle;
			public Dictionary<string, int> ShipFragments;
		}
		#endregion

		#region SaveData_v08
		/// <summary>
		/// Turns SelectedColorStyle into a dictionary with one style per part type, so v07 data
		/// cannot go through the generic conversion and has its own Convert.
		/// </summary>
		[Serializable]
		public class SaveData_v08 : SaveGameDataV3
		{
			public SaveData_v08()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = new Dictionary<ShipPartType, ShipColorStyle>();

				ShipFragments = new Dictionary<string, int>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 8; }
			}
			#endregion
			
			/// <summary>
			/// Converts by hand. Dictionaries from the v07 object are assigned by reference, not
			/// copied. The single v07 style is fanned out to the three part types: a v07 style of
			/// Yellow gives Cockpit, Jet and Wing all set to Yellow.
			/// </summary>
			public static SaveData_v08 Convert(object _obj)
			{
				if (_obj is SaveData_v08)
					return (SaveData_v08)_obj;

				var old = SaveData_v07.Convert(_obj);
				var newData = new SaveData_v08();

				newData.PropertyLevels = old.PropertyLevels;
				newData.AssignedAbilities = old.AssignedAbilities;
				newData.Transactions = old.Transactions;
				newData.SelectedShipParts = old.SelectedShipParts;
				// Clearing first keeps the three Add calls from throwing if a key were already
				// present.
				newData.SelectedColorStyle.Clear();
				newData.SelectedColorStyle.Add(ShipPartType.Cockpit, old.SelectedColorStyle);
				newData.SelectedColorStyle.Add(ShipPartType.Jet, old.SelectedColorStyle);
				newData.SelectedColorStyle.Add(ShipPartType.Wing, old.SelectedColorStyle);
				newData.ShipFragments = old.ShipFragments;

				return newData;
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<ShipPartType,string> SelectedShipParts;
			public Dictionary<ShipPartType, ShipColorStyle> SelectedColorStyle;
			public Dictionary<string, int> ShipFragments;
		}
		#endregion
		
		#region SaveData_v09
		/// <summary>
		/// Adds markers for seen parts (part id to an int) and seen abilities (ability id to a
		/// flag).
		/// </summary>
		[Serializable]
		public class SaveData_v09 : SaveGameDataV3
		{
			public SaveData_v09()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = new Dictionary<ShipPartType, ShipColorStyle>();
				
				ShipFragments = new Dictionary<string, int>();
				SeenShipParts = new Dictionary<string, int>();
				SeenAbilities = new Dictionary<string, bool>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 9; }
			}
			#endregion
			
			public static SaveData_v09 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v09>(_obj, SaveData_v08.Convert);
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<ShipPartType,string> SelectedShipParts;
			public Dictionary<ShipPartType, ShipColorStyle> SelectedColorStyle;
			public Dictionary<string, int> ShipFragments;
			public Dictionary<string, int> SeenShipParts;
			public Dictionary<string, bool> SeenAbilities;
		}
		#endregion

		#region SaveData_v10
		/// <summary>
		/// Adds TransactionsV2, whose commands carry an Amount, next to the older Transactions.
		/// </summary>
		[Serializable]
		public class SaveData_v10 : SaveGameDataV3
		{
			public SaveData_v10()
			{
				PropertyLevels = new Dictionary<ShipPropertyType,int>()
				{
					{ShipPropertyType.Hull, 1},
					{ShipPropertyType.Missile, 1},
					{ShipPropertyType.MachineGun, 0},
					{ShipPropertyType.Abilities, 1},
				};
				
				AssignedAbilities = new Dictionary<int, string>();
				Transactions = new Dictionary<string, TransactionCmd_v01>();
				TransactionsV2 = new Dictionary<string, TransactionCmd_v02>();
				SelectedShipParts = new Dictionary<ShipPartType, string>();
				SelectedColorStyle = new Dictionary<ShipPartType, ShipColorStyle>();
				
				ShipFragments = new Dictionary<string, int>();
				SeenShipParts = new Dictionary<string, int>();
				SeenAbilities = new Dictionary<string, bool>();
			}
			
			#region implemented abstract members of SaveGameData
			public override int Version
			{
				get { return 10; }
			}
			#endregion
			
			/// <summary>
			/// After the chain, every v01 command is copied into TransactionsV2 with Amount 1. For
			/// example, Transactions {"a": AssignAbility} and an empty TransactionsV2 give
			/// TransactionsV2 {"a": AssignAbility, 1}. A key already present in TransactionsV2
			/// keeps its existing entry.
			/// </summary>
			public static SaveData_v10 Convert(object _obj)
			{
				var save =  SaveGameUtil.ConvertSaveGame<SaveData_v10>(_obj, SaveData_v09.Convert);
				
				//migrate transactions
				if(save.Transactions.Count > 0)
				{
					foreach(var kvp in save.Transactions)
					{
						var old = kvp.Value;
						var trans = new TransactionCmd_v02();
						trans.Type = old.Type;
						trans.Data = old.Data;
						trans.Amount = 1;
						
						if(!save.TransactionsV2.ContainsKey (kvp.Key))
						{
							save.TransactionsV2.Add(kvp.Key, trans);
						}
					}
					
					// Emptying the old map means a second Convert of the same object finds nothing
					// left to move.
					save.Transactions.Clear();
				}
				
				return save;
			}
			
			public Dictionary<ShipPropertyType, int> PropertyLevels;
			public Dictionary<int, string> AssignedAbilities;
			public Dictionary<string, TransactionCmd_v01> Transactions;
			public Dictionary<string, TransactionCmd_v02> TransactionsV2;
			public Dictionary<ShipPartType,string> SelectedShipParts;
			public Dictionary<ShipPartType, ShipColorStyle> SelectedColorStyle;
			public Dictionary<string, int> ShipFragments;
			public Dictionary<string, int> SeenShipParts;
			public Dictionary<string, bool> SeenAbilities;
		}
		#endregion
		#endregion
		
		[Serializable]
		public class TransactionCmd_v01
		{
			public TransactionCmdType Type;
			public string Data;
		}

		[Serializable]
		public class TransactionCmd_v02
		{
			public TransactionCmdType Type;
			public string Data;
			public double Amount;
		}

		/// <summary>
		/// Kinds of command stored in the Transactions maps.
		/// </summary>
		public enum TransactionCmdType
		{
			AssignAbility,
			IncFragment,
		}


		public UpgradeMultiplierSelection.MultiplierType UpgradeFactor
		{
			get { return upgradeFactor; }
		}
		
		public void SetUpgradeFactor(UpgradeMultiplierSelection.MultiplierType _factor)
		{
			upgradeFactor = _factor;
		}
		
		/// <summary>
		/// Raised only by NotifyShipPropertyUpgraded, and only when at least one handler is
		/// attached.
		/// </summary>
		public event Action<ShipPropertyType> ShipPropertyUpgraded;
		
		public void NotifyShipPropertyUpgraded(ShipPropertyType _type)
		{
			if (ShipPropertyUpgraded != null)
			{
				ShipPropertyUpgraded(_type);
			}
		}
		
		/// <summary>
		/// Inserts or replaces the level for this type. It does not mark DPS dirty.
		/// </summary>
		public void OverrideShipPropertyValue(ShipPropertyType _type, int _val)
		{
			if(overwrittenShipPropertyValues.ContainsKey(_type))
			{
				overwrittenShipPropertyValues[_type] = _val;
			}
			else
			{
				overwrittenShipPropertyValues.Add(_type, _val);
			}
		}
		
		public void ClearOverriddenShipProperties()
		{
			overwrittenShipPropertyValues.Clear();
		}
		
		/// <summary>
		/// Checks in order: the session override, then the derived hull, then the stored upgrade
		/// level. An override on Hull itself therefore wins over the derivation.
		/// </summary>
		public int GetLevel(ShipPropertyType _type)
		{
			if(overwrittenShipPropertyValues.ContainsKey(_type))
			{
				return overwrittenShipPropertyValues[_type];
			}
			
			// Without the hull feature, Hull is the rounded-up average of the other three levels,
			// read through GetLevel so their overrides count. For example, 4, 2 and 3 sum to 9 and
			// give 3; 4, 2 and 2 sum to 8, and 8/3 ≈ 2.67 rounds up to 3.
			if(!FeatureToggles.HasHull && _type == ShipPropertyType.Hull)
			{
				var sum = GetLevel(ShipPropertyType.Abilities) + GetLevel(ShipPropertyType.MachineGun) + GetLevel(ShipPropertyType.Missile);
				sum = Mathf.CeilToInt(sum/3f);
				return sum;
			}
			
			return TransactionDBManager.Instance.ShipData.upgrades.GetLevel(_type);
		}
		
		/// <summary>
		/// Packs the four current levels, overrides included, into tracking data; Hull is sent as
		/// shield.
		/// </summary>
		public ShipLevelData GetLevelTrackingData()
		{
			var data = new ShipLevelData();
			data.mg = GetLevel(ShipPropertyType.MachineGun);
			data.missile = GetLevel(ShipPropertyType.Missile);
			data.shield = GetLevel(ShipPropertyType.Hull);
			data.ability = GetLevel(ShipPropertyType.Abilities);
			return data;
		}
		
		// is this type currently unlocked?
		public bool IsShipPropertyUnlocked(ShipPropertyType _type)
		{
			int level = GetLevel(_type);
			var property = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);
			return (level > 0) && (property.UnlockSector <= GameProgressManager.Instance.HighestSector);
		}
		
		/// <summary>
		/// Maps each property type to its BoostQueryType. Any type not listed returns a neutral
		/// 1.0.
		/// </summary>
		public double GetShipPropertyBoost(ShipPropertyType _type, bool _permanentOnly)
		{
			if(_type == ShipPropertyType.MachineGun)
			{
				return BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage, _permanentOnly);
			}
			else if(_type == ShipPropertyType.Missile)
			{
				return BoostManager.Instance.GetBoostedValue(BoostQueryType.MissileDamage, _permanentOnly);
			}
			else if(_type == ShipPropertyType.Abilities)
			{
				return BoostManager.Instance.GetBoostedValue(BoostQueryType.AbilityValue, _permanentOnly);
			}
			else if(_type == ShipPropertyType.Hull)
			{
				return BoostManager.Instance.GetBoostedValue(BoostQueryType.Hull, _permanentOnly);
			}
			
			return 1.0;
		}
		
		// get the current value of the specified ship property at its current level
		public double GetShipPropertyValue(ShipPropertyType _type)
		{		
			// get the property config
			var property = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);
			
			// get the players current level in this property
			int playerLevel = GetLevel(_type);
			
			// calculate the value by using the property config
			double val = property.Value.CalculateValue(playerLevel);
			
			return val;
		}
		
		// calculate how much of an increase is gained by upgrading the specified ship property
		public double GetShipPropertyUpgradeIncrease(ShipPropertyType _type, int _levels=1)
		{
			// get the property config
			var property = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);
			
			// get the players current level in this property
			int playerLevel = GetLevel(_type);
			
			// get the current value of this property based on the players level and the property config
			double currentValue = property.Value.CalculateValue(playerLevel);
			
			// calculate what the value would be at the next level of the property
			double nextLevelValue = property.Value.CalculateValue(playerLevel + _levels);
			
			// the difference would be the displayed level up increase
			double diff = nextLevelValue - currentValue;
			
			return diff;
		}
		
		// calculate the cost of upgrading the specified ship property
		public double GetShipPropertyUpgradeCost(ShipPropertyType _type, int _levels=1)
		{			
			// get the property config
			var property = PlayerShipConfigManager.Instance.GetPropertyConfigByType(_type);
			
			// get the players current level in this property
			int playerLevel = GetLevel(_type);
			
			double cost = 0.0;
			
			// add up costs for all levels of upgrade
			for(int i=0;i<_levels;i++)
			{
				// get the base cost of this level of upgrade of the ship property based on its config and the level being upgraded from
				cost += property.Cost.CalculateValue(playerLevel+i);
			}
			
			// adjust base cost with multiplier gained from boosts
			double boostedCost = BoostHelper.CalculateBoostedValue(cost, BoostQueryType.UpgradeCost);
			
			return boostedCost;
		}
		
		/// <summary>
		/// Total cost to raise all four properties by _levels each; each property's cost is boosted
		/// separately before the sum.
		/// </summary>
		public double GetShipPropertyUpgradeCost(int _levels)
		{
			double sum = 0.0;
			sum += GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun, _levels);
			sum += GetShipPropertyUpgradeCost(ShipPropertyType.Missile, _levels);
			sum += GetShipPropertyUpgradeCost(ShipPropertyType.Hull, _levels);
			sum += GetShipPropertyUpgradeCost(ShipPropertyType.Abilities, _levels);
			return sum;
		}
		
		public event Action ShipBoostChanged;
		
		public event Action ShipFragmentsChanged;
		
		/// <summary>
		/// Marks DPS dirty before raising the events, so handlers that read CurrentDPS get a fresh
		/// value. ShipBoostChanged fires before ShipFragmentsChanged.
		/// </summary>
		public void NotifyShipFragmentsChanged()
		{
			SetDpsDirty();

			if (ShipBoostChanged != null)
			{
				ShipBoostChanged();
			}

			if (ShipFragmentsChanged != null)
			{
				ShipFragmentsChanged();
			}
		}

		/// <summary>
		/// Reads the stored fragment collection directly, so fragment overrides do not affect it.
		/// </summary>
		public int CollectedFragments
		{
			get { return TransactionDBManager.Instance.ShipData.fragments.Count; }
		}
		
		// only force a special value for this session; does not save
		public void OverrideFragments(string _id, int _count)
		{
			if(overwrittenFragments.ContainsKey(_id))
			{
				overwrittenFragments[_id] = _count;
			}
			else
			{
				overwrittenFragments.Add(_id, _count);
			}
		}
		
		public void ClearOverriddenFragments()
		{
			overwrittenFragments.Clear();
		}
		
		// get how many fragments the player has collected of this type of ship part
		public int GetCollectedFragments(string _id)
		{			
			// The stored count is read first and then replaced when an override exists for this
			// id.
			int count = TransactionDBManager.Instance.ShipData.fragments.GetCount(_id);
			
			if(overwrittenFragments.ContainsKey(_id))
			{
				count = overwrittenFragments[_id];
			}
			
			return count;
		}
		
		// only force a special value for this session; does not save
		public void OverrideShipPart(ShipPartType _type, string _id)
		{
			if(overwrittenShipParts.ContainsKey(_type))
			{
				overwrittenShipParts[_type] = _id;
			}
			else
			{
				overwrittenShipParts.Add(_type, _id);
			}
		}
		
		/// <summary>
		/// Inserts or replaces the session style for this part type; it is not saved.
		/// </summary>
		public void OverrideShipStyle(ShipPartType _type, ShipColorStyle _style)
		{
			if(overwrittenShipStyles.ContainsKey(_type))
			{
				overwrittenShipStyles[_type] = _style;
			}
			else
			{
				overwrittenShipStyles.Add(_type, _style);
			}
		}
		
		/// <summary>
		/// Clears part and style overrides together; fragment and level overrides are cleared
		/// separately.
		/// </summary>
		public void ClearOverriddenShipParts()
		{
			overwrittenShipParts.Clear();
			overwrittenShipStyles.Clear();
		}
		
		// the color style the player is currently using
		public ShipColorStyle GetAssignedColorStyle(ShipPartType _type)
		{
			// An override wins outright. Otherwise the style stored for that part type in the ship
			// config is returned.
			if(overwrittenShipStyles.ContainsKey(_type))
			{
				return overwrittenShipStyles[_type];
			}

			return TransactionDBManager.Instance.ShipData.config.GetAssignedStyle(_type);
		}

		// the id of the part of this type the player is currently using
		public string GetAssignedShipPart(ShipPartType _type)
		{			
			string partId = TransactionDBManager.Instance.ShipData.config.GetAssignedPart(_type);
			
			// apply special override
			if(overwrittenShipParts.ContainsKey(_type))
			{
				partId = overwrittenShipParts[_type];
			}
			
			// if none assigned fall back to default
			if(partId == null)
			{
				// A null override also ends up here, so an override can only replace the stored
				// part with a real id.
				partId = ShipPartManager.Instance.GetDefaultPartId(_type);
			}
			
			return partId;
		}

		// get the boost that a ship part of type _changes for the specified query
		// returns the multiplicator for this boost type
		double getShipPartBoostMultiplicator(ShipPartType _type, BoostQueryType _query)
		{
			// get the assigned part for this type
			string id = GetAssignedShipPart(_type);
			
			// get the fragments collected of the assigend part for this type
			int fragments = GetCollectedFragments(id);
			
			// get the total config for the assigned part of this type
			ShipPartConfig part = ShipPartManager.Instance.GetById(id);
			// An unknown part id contributes 0.0, the same as a part that has no boost for this
			// query.
			if (part == null)
				return 0.0;
			
			return part.Modifier.GetBoostValue(_query, fragments);
		}

		// get the final factor to change the query by
		public double GetShipBoostMultiplicator(BoostQueryType _query)
		{
			double factor = 0.0;
			
			// go through each ship part type
			factor += getShipPartBoostMultiplicator(ShipPartType.Cockpit, _query);
			factor += getShipPartBoostMultiplicator(ShipPartType.Jet, _query);
			factor += getShipPartBoostMultiplicator(ShipPartType.Wing, _query);
			
			return factor;
		}
		
		// calculate boost for property depending on active ship part
		public double CalculateShipPartBoost(double _origin, BoostQueryType _query)
		{
			double factor = GetShipBoostMultiplicator(_query);
			
			// The query kind decides how the summed factor is applied. With origin 100 and factor
			// 0.2: additive gives 100.2, multiplicative gives 20, and any other kind gives 100 ×
			// 1.2 = 120. A multiplicative total of 0 means no part contributes, so the origin is
			// returned instead of zero.
			if(_query.isAdditive())
			{
				return _origin + factor;
			}
			else if(_query.isMultiplicative())
			{
				if(factor == 0.0)
				{
					return _origin;
				}
				return _origin * factor;
			}
			else
			{
				return _origin * (1.0 + factor);
			}
		}
		
		public bool HasSeenShipPart(string _id, int _tier)
		{
			return TransactionDBManager.Instance.ShipData.markers.HasSeenShipPart(_id, _tier);
		}

		public PlayerShipConfig ShipConfig
		{
			get { return playerShipConfig; }
		}

		/// <summary>
		/// Returns the live dictionary, so a caller's changes alter the manager's state directly.
		/// </summary>
		public Dictionary<int, string> AssignedAbilities
		{
			get { return assignedAbilities; }
		}
		
		public bool HasSeenAbility(string _id)
		{
			return TransactionDBManager.Instance.ShipData.markers.HasSeenTech(_id);
		}

		/// <summary>
		/// Recomputes only while dirty. A later change to levels or boosts shows up here only after
		/// SetDpsDirty, NotifyShipFragmentsChanged or a boost update.
		/// </summary>
		public double CurrentDPS
		{
			get 
			{
				if(dpsDirty)
				{
					updateDps();
				}
				
				return dps;
			}
		}
		
		/// <summary>
		/// Machine gun and missile values include any level overrides and are each boosted by their
		/// own query before weighting. For example, a boosted MG of 10 and missile of 5 give 10 +
		/// 5×8 = 50.
		/// </summary>
		void updateDps()
		{
			//mg
			double val = GetShipPropertyValue(ShipPropertyType.MachineGun);
			double boostedVal = BoostHelper.CalculateBoostedValue(val, BoostQueryType.MachineGunDamage);
			
			//missile
			double misVal = GetShipPropertyValue(ShipPropertyType.Missile);
			double misBoostedVal = BoostHelper.CalculateBoostedValue(misVal, BoostQueryType.MissileDamage);
			
			//each missile = 8 mgs
			dps = boostedVal + misBoostedVal*8;
			
			dpsDirty = false;
		}
		
		/// <summary>
		/// Nothing in the override methods calls this, so callers that change levels must call it
		/// before CurrentDPS reflects the change.
		/// </summary>
		public void SetDpsDirty()
		{
			dpsDirty = true;
		}

		/// <summary>
		/// A Unity coroutine, so it has to be started with StartCoroutine. The config loads at
		/// once, and the remaining steps run only after the end-of-frame wait.
		/// </summary>
		public IEnumerator InitCo()
		{
			playerShipConfig = Resources.Load<PlayerShipConfig>("Config/PlayerShips/Phoenix");

			yield return new WaitForEndOfFrame();
			restoreState();

			ensureSingleAbilityAssignments();

			BoostManager.Instance.BoostsUpdated += onPermanentBoostsUpdated;
		}

		void onPermanentBoostsUpdated()
		{
			SetDpsDirty();
		}

		/// <summary>
		/// The first slot the enumeration reaches keeps an ability id, and later slots with the
		/// same id are set to null. For example, {0:"a", 1:"b", 2:"a"} becomes {0:"a", 1:"b",
		/// 2:null}.
		/// </summary>
		void ensureSingleAbilityAssignments()
		{
			//make sure each ability is only assigned once
			HashSet<string> set = new HashSet<string>();
			List<int> doubles = new List<int>();
			foreach(var kvp in assignedAbilities)
			{
				if(!set.Contains(kvp.Value))
				{
					set.Add(kvp.Value);
				}
				else
				{
					doubles.Add(kvp.Key);
				}
			}
			
			// Duplicates are collected first and written afterwards, because changing dictionary
			// values inside the foreach would break its enumerator.
			for(int i=0;i<doubles.Count;i++)
			{
				assignedAbilities[doubles[i]] = null;
			}
		}
	}
}
