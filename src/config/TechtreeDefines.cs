/*
 * Defines the tech-tree data model. Each entry asset holds a modifier type, a research category
 * and an ordered list of levels, and each level carries a value, a duration, parent requirements
 * and item costs. TechtreeQueryUtil turns a boost query into the modifier types whose entries feed
 * it. An entry's current level is read from the ship's techtree data and turned into a cumulative
 * value by summing levels one through that level. The sanity check walks parent links depth-first
 * to report empty parents and circular requirements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.config {
	public class TechtreeQueryUtil {

		/// <summary>
		/// Every query here maps to a single modifier type, but Resolve returns a list, so one
		/// query could combine several. CreditsDrop and CreditsDropLevel both resolve to
		/// Credit_Drop.
		/// </summary>
		private static Dictionary<BoostQueryType, List<TechTreeModifierType>> queryLookup = new Dictionary<BoostQueryType, List<TechTreeModifierType>>() {
			{ BoostQueryType.MachineGunDamage, new List<TechTreeModifierType>() { TechTreeModifierType.MG_Damage } },
			{ BoostQueryType.MissileDamage, new List<TechTreeModifierType>() { TechTreeModifierType.Missile_Damage } },

			{ BoostQueryType.MissileCritChance, new List<TechTreeModifierType>() { TechTreeModifierType.Missile_Crit_Chance } },
			{ BoostQueryType.MissileCritFactor, new List<TechTreeModifierType>() { TechTreeModifierType.Missile_Crit_Damage } },
			{ BoostQueryType.LaserbeamCooldown, new List<TechTreeModifierType>() { TechTreeModifierType.Laserbeam_Cooldown } },
			{ BoostQueryType.MachineGunSpeed, new List<TechTreeModifierType>() { TechTreeModifierType.MG_Firerate } },
			{ BoostQueryType.AutoTapDuration, new List<TechTreeModifierType>() { TechTreeModifierType.AutoTap_Duration } },
			{ BoostQueryType.EliteBossDamage, new List<TechTreeModifierType>() { TechTreeModifierType.Elite_Boss_Damage } },
			{ BoostQueryType.BombDamage, new List<TechTreeModifierType>() { TechTreeModifierType.Bomb_Damage } },
			{ BoostQueryType.MachineGunCritChance, new List<TechTreeModifierType>() { TechTreeModifierType.MG_Crit_Chance } },
			{ BoostQueryType.MachineGunCritFactor, new List<TechTreeModifierType>() { TechTreeModifierType.MG_Crit_Damage } },
			{ BoostQueryType.IonStormDamage, new List<TechTreeModifierType>() { TechTreeModifierType.Ion_Storm_Damage } },
			{ BoostQueryType.LaserDronesCooldown, new List<TechTreeModifierType>() { TechTreeModifierType.Laser_Drones_Cooldown } },
			{ BoostQueryType.GattlingGunDuration, new List<TechTreeModifierType>() { TechTreeModifierType.Gattling_Duration } },
			{ BoostQueryType.Hull, new List<TechTreeModifierType>() { TechTreeModifierType.Hull } },
			{ BoostQueryType.ProjectileResistance, new List<TechTreeModifierType>() { TechTreeModifierType.Projectile_Resistance } },
			{ BoostQueryType.ExplosionResistenace, new List<TechTreeModifierType>() { TechTreeModifierType.Explosion_Resistance } },
			{ BoostQueryType.LaserResistance, new List<TechTreeModifierType>() { TechTreeModifierType.Laser_Resistance } },
			{ BoostQueryType.MissileResistance, new List<TechTreeModifierType>() { TechTreeModifierType.Missile_Resistance } },
			{ BoostQueryType.EliteBossResistance, new List<TechTreeModifierType>() { TechTreeModifierType.Elite_Boss_Resistance } },
			{ BoostQueryType.Evasion, new List<TechTreeModifierType>() { TechTreeModifierType.Evasion_Chance } },
			{ BoostQueryType.AbsorbCapacity, new List<TechTreeModifierType>() { TechTreeModifierType.Absorb_Capacity } },
			{ BoostQueryType.DeflectDuration, new List<TechTreeModifierType>() { TechTreeModifierType.Deflect_Duration } },
			{ BoostQueryType.DeflectCooldown, new List<TechTreeModifierType>() { TechTreeModifierType.Deflect_Cooldown } },

			{ BoostQueryType.UpgradeCost, new List<TechTreeModifierType>() { TechTreeModifierType.Upgrade_Cost_Reduction } },

			{ BoostQueryType.CreditsDrop, new List<TechTreeModifierType>() { TechTreeModifierType.Credit_Drop } },
			{ BoostQueryType.CreditsDropLevel, new List<TechTreeModifierType>() { TechTreeModifierType.Credit_Drop } },
			{ BoostQueryType.HyperDriveTime, new List<TechTreeModifierType>() { TechTreeModifierType.HyperDrive_Duration } },
			{ BoostQueryType.DoubleCreditTime, new List<TechTreeModifierType>() { TechTreeModifierType.DoubleCredit_Duration } },
			{ BoostQueryType.DoubleDamageTime, new List<TechTreeModifierType>() { TechTreeModifierType.DoubleDamage_Duration } },

			{ BoostQueryType.OfflineProgressionTime, new List<TechTreeModifierType>() { TechTreeModifierType.Idle_Time } },
			{ BoostQueryType.HyperDriveDamage, new List<TechTreeModifierType>() { TechTreeModifierType.HyperDrive_Damage } },

            { BoostQueryType.BountyRushCount, new List<TechTreeModifierType>() { TechTreeModifierType.Bounty_Rush_Count } },
            { BoostQueryType.ScrapProbability, new List<TechTreeModifierType>() { TechTreeModifierType.Scrap_Chance_Reduction } },
		};

		/// <summary>
		/// An unmapped query gets a fresh empty list, so GetBoostValue returns 0 for it. Mapped
		/// queries return the shared static list.
		/// </summary>
		public static List<TechTreeModifierType> Resolve( BoostQueryType _query ) {
			if ( queryLookup.ContainsKey( _query ) ) {
				return queryLookup[ _query ];
			}
			return new List<TechTreeModifierType>();
		}

	}

	[CreateAssetMenu( menuName = "AldeTor/TechTree/Entry" )]
	public class TechtreeEntryConfig : ScriptableObject, HasUUID, aldetor.debug.ISanityCheck, IHasWeakReference {

		/// <summary>
		/// TechtreeManager uses these member names as timer keys, so renaming a member changes
		/// which timer it reads.
		/// </summary>
		public enum ResearchCategory {
			OffenseResearch = 0,
			DefenseResearch = 1,
			LeadershipResearch = 2
		}

		[UUID]
		public string Id;
		public ResearchCategory Category;
		public TechTreeModifierType Type;

		public WeakSpriteReference Image;
		public WeakSpriteReference GreyImage;

		public LocalizableTextProperty Name;

		public bool HasDescription = false;
		public LocalizableTextProperty Description;

		/// <summary>
		/// Index 0 is level 1, so an entry at level n has gained the values of Levels[0] through
		/// Levels[n-1].
		/// </summary>
		public List<TechtreeLevel> Levels = new List<TechtreeLevel>();

		/// <summary>
		/// Returns the first level's value type, since the loop returns on its first pass. With no
		/// levels it returns Percent.
		/// </summary>
		public TechtreeValueType ValueType {
			get {
				for ( int i = 0; i < Levels.Count; i++ ) {
					return Levels[ i ].ValueType;
				}
				return TechtreeValueType.Percent;
			}
		}

		/// <summary>
		/// Only the first level's parents decide unlocking. An entry with no levels or no
		/// first-level parents counts as unlocked. Example: a parent requirement of level 3 with
		/// the parent at level 2 returns false.
		/// </summary>
		public bool IsUnlocked( aldetor.transaction.db.ShipData _data ) {
			if ( Levels.Count > 0 ) {
				List<TechtreeParentsEntry> parentList = Levels[ 0 ].Parents;
				if ( parentList != null ) {
					for ( int i = 0; i < parentList.Count; i++ ) {
						TechtreeParentsEntry entry = parentList[ i ];
						int techtreeLevel = _data.techtree.GetLevel( entry.Parent.Id );
						if ( techtreeLevel < entry.Level ) {
							return false;
						}
					}
				}
			}
			return true;
		}

		public int GetLevel( aldetor.transaction.db.ShipData _data ) {
			return _data.techtree.GetLevel( this.Id );
		}

		/// <summary>
		/// Levels are 1-based. Level 0 or below yields 0, and levels past the end are clamped to
		/// the last one. Example: values 5, 3 and 2 at level 2 sum to 8, and at level 7 all three
		/// sum to 10. With no levels the clamp gives -1, the loop does not run, and the sum is 0.
		/// </summary>
		public double GetLevelValue( int _level ) {
			_level -= 1;
			if ( _level < 0 ) {
				return 0.0;
			}
			if ( _level >= this.Levels.Count ) {
				_level = this.Levels.Count - 1;
			}
			double value = 0.0;
			for ( int i = 0; i <= _level; i++ ) {
				value += this.Levels[ i ].GetValue();
			}
			return value;
		}

		/// <summary>
		/// Uses the same 1-based index and end clamp as GetLevelValue, returning null for level 0
		/// or below.
		/// </summary>
		public TechtreeLevel GetLevelData( int _level ) {
			_level -= 1;
			if ( _level < 0 ) {
				return null;
			}
			if ( _level >= this.Levels.Count ) {
				_level = this.Levels.Count - 1;
			}
			return this.Levels[ _level ];
		}

		/// <summary>
		/// A level equal to the level count means every defined level has been bought.
		/// </summary>
		public bool IsMaxedLevel( int _level ) {
			return _level >= this.Levels.Count;
		}

		/// <summary>
		/// Checks the costs and parent requirements of the next level, whose index equals the
		/// current level. When no next level exists, nothing is checked and the result is true.
		/// </summary>
		public bool CanUpgrade( aldetor.transaction.db.ShipData _shipData, aldetor.transaction.db.Inventory _inventoryData ) {
			int level = GetLevel( _shipData );
			level += 1;
			if ( level - 1 < this.Levels.Count ) {
				var techtreeLevel = this.Levels[ level - 1 ];
				for (int i=0; i<techtreeLevel.Costs.Count; i++) {
					var cost = techtreeLevel.Costs[i];
					// Each cost is compared against the consumable count in the inventory, and a
					// single shortfall fails the check.
					if (_inventoryData.Consumables.GetItemCount(cost.ItemType) < cost.Amount ) {
						return false;
					}					
				}
				// Unlike IsUnlocked, this reads the next level's parents rather than only those of
				// level 1.
				for ( int i = 0; i < techtreeLevel.Parents.Count; i++ ) {
					TechtreeParentsEntry entry = techtreeLevel.Parents[ i ];
					int parentLevel = _shipData.techtree.GetLevel( entry.Parent.Id );
					if ( parentLevel < entry.Level ) {
						return false;
					}
				}
			}
			return true;
		}

		public string GetUUID() {
			return Id;
		}

		/// <summary>
		/// Depth-first walk over the parents of every level, stopping at the first chain that leads
		/// back to _startId or to any entry already on the current chain. _path collects asset
		/// names for the warning.
		/// </summary>
		private bool checkRecursive( string _startId, TechtreeEntryConfig _nextConfig, string _path ) {
			// Each check starts with an empty set of entries on the current chain.
			return checkRecursive( _startId, _nextConfig, _path, new HashSet<TechtreeEntryConfig>() );
		}

		private bool checkRecursive( string _startId, TechtreeEntryConfig _nextConfig, string _path, HashSet<TechtreeEntryConfig> _onPath ) {
			// Add fails when _nextConfig is already on the chain, which means there is a loop that
			// does not pass through _startId.
			if ( !_onPath.Add( _nextConfig ) ) {
				Debug.LogWarning( "Found Circular Path: " + _path );
				return false;
			}
			foreach ( var item in _nextConfig.Levels ) {
				foreach ( var p in item.Parents ) {
					if ( p.Parent != null ) {
						// Comparing ids catches a loop back to the start even when the parent is a
						// different asset object with the same id.
						if ( p.Parent.Id == _startId ) {
							Debug.LogWarning( "Found Circular Path: " + _path + " -> " + p.Parent.name );
							return false;
						} else if ( !checkRecursive( _startId, p.Parent, _path + " -> " + p.Parent.name, _onPath ) ) {
							return false;
						}
					}
				}
			}
			// Removing the entry on the way out lets a shared ancestor reached through separate
			// branches pass without being reported as a cycle.
			_onPath.Remove( _nextConfig );
			return true;
		}

		/// <summary>
		/// Checking goes on after an empty parent is found, so both kinds of problem are logged in
		/// one pass. The recursive walk skips null parents.
		/// </summary>
		public bool DoSanityCheck() {
			bool success = true;
			foreach ( var item in Levels ) {
				foreach ( var p in item.Parents ) {
					if ( p.Parent == null ) {
						Debug.LogWarning( "Found empty Parent Entry.", this );
						success = false;
					}
				}
			}

			if ( !checkRecursive( Id, this, this.name ) ) {
				Debug.LogWarning( "Found Circular Reference Starting from " + this.name, this );
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Returns both sprite references, Image first.
		/// </summary>
		public List<IWeakReference> GetWeakReferences() {
			List<IWeakReference> references = new List<IWeakReference>();
			references.Add( Image );
			references.Add( GreyImage );
			return references;
		}
	}

	[System.Serializable]
	public class TechtreeLevel
	{
		public TechtreeValueType ValueType;
		public double Value;

		public float Duration;

		public List<TechtreeParentsEntry> Parents = new List<TechtreeParentsEntry>();

		public List<TechtreeCostEntry> Costs = new List<TechtreeCostEntry>();

		/// <summary>
		/// Minutes values are multiplied by 60 so they add up with Seconds, while every other type,
		/// listed or not, returns Value unchanged. Example: 2 minutes gives 120.
		/// </summary>
		public double GetValue() {
			if ( ValueType == TechtreeValueType.Percent ) {
				return Value;
			} else if ( ValueType == TechtreeValueType.Seconds ) {
				return Value;
			} else if ( ValueType == TechtreeValueType.Minutes ) {
				return Value * 60.0;
			} else if ( ValueType == TechtreeValueType.Count ) {
				return Value;
			}

			return Value;

		}
	}

	[System.Serializable]
	public class TechtreeParentsEntry
	{
		public TechtreeEntryConfig Parent;
		/// <summary>
		/// The lowest level the parent must have reached, compared against the parent's level in
		/// the ship's techtree data.
		/// </summary>
		public int Level;
	}

	[System.Serializable]
	public class TechtreeCostEntry
	{
		public WalletManager.ConsumableItemType ItemType;
		/// <summary>
		/// The required count of ItemType, checked against the inventory consumables in CanUpgrade.
		/// </summary>
		public int Amount;
	}

}
