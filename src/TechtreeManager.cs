/*
 * Loads tech-tree entry configs asynchronously into two lookups, one by id and one by modifier
 * type. It then answers boost queries by summing each entry's cumulative level value from ship
 * data. InitCo must finish before GetById, GetByType or GetBoostValue return anything other than
 * null, an empty list or 0. Research timing reads per-category timers from Statistics, keyed by
 * the category enum name, and reports the shortest remaining time. NotifyTechtreeUpdated raises
 * the event and then tells BoostManager to refresh its boosts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.config;

namespace aldetor {
	public class TechtreeManager {

		public event Action TechtreeUpdated;
		/// <summary>
		/// BoostManager is notified after the subscribers run, and it is notified even when there
		/// are no subscribers.
		/// </summary>
		public void NotifyTechtreeUpdated() {
			if ( TechtreeUpdated != null ) {
				TechtreeUpdated();
			}
			BoostManager.Instance.NotifyUpdatedBoosts();
		}

		/// <summary>
		/// Created lazily on first access without locking; this is a plain object, not a
		/// MonoBehaviour.
		/// </summary>
		private static TechtreeManager instance;
		public static TechtreeManager Instance {
			get {
				if ( instance == null ) {
					instance = new TechtreeManager();
				}
				return instance;
			}
		}

		private Dictionary<string, TechtreeEntryConfig> configLookup = new Dictionary<string, TechtreeEntryConfig>();
		private Dictionary<TechTreeModifierType, List<TechtreeEntryConfig>> modifierTypeLookup = new Dictionary<TechTreeModifierType, List<TechtreeEntryConfig>>();

		public IEnumerator InitCo() {

			AsyncConfigLoader<TechtreeEntryConfig> itemLoader = new AsyncConfigLoader<TechtreeEntryConfig>();
			yield return itemLoader.LoadCo();
			var items = itemLoader.Data;

			// Clearing first lets InitCo run again without keeping entries from an earlier load.
			configLookup.Clear();
			modifierTypeLookup.Clear();
			for ( int i = 0; i < items.Length; i++ ) {
				var item = items[ i ];
				// When ids are duplicated, the first loaded config is the one kept in the id
				// lookup.
				if ( !configLookup.ContainsKey( item.Id ) ) {
					configLookup.Add( item.Id, item );
				}
				if ( !modifierTypeLookup.ContainsKey( item.Type ) ) {
					modifierTypeLookup.Add( item.Type, new List<TechtreeEntryConfig>() );
				}
				var list = modifierTypeLookup[ item.Type ];
				// add becomes true when this type's list already holds an entry with the same id,
				// and the item is then skipped. Example: two configs with id A and the same type
				// leave one entry. With different types, each type list gets its own copy.
				bool add = false;
				for ( int j = 0; j < list.Count; j++ ) {
					if ( list[ j ].Id == item.Id ) {
						add = true;
						break;
					}
				}
				if ( !add ) {
					modifierTypeLookup[ item.Type ].Add( item );
				}
			}

		}

		public TechtreeEntryConfig GetById( string _id ) {
			if ( configLookup.ContainsKey( _id ) ) {
				return configLookup[ _id ];
			}
			return null;
		}

		public List<TechtreeEntryConfig> GetByType( TechTreeModifierType _type ) {
			if ( modifierTypeLookup.ContainsKey( _type ) ) {
				return modifierTypeLookup[ _type ];
			}
			// Unknown types get a new empty list. Known types return the stored list itself, so
			// changing it changes the lookup.
			return new List<TechtreeEntryConfig>();
		}

		/// <summary>
		/// Resolves the query to modifier types, then adds the cumulative value at the current
		/// level of every entry of each type, reading levels from TransactionDBManager's ship data.
		/// Example: one entry at level 2 with level values 5 and 3 gives 8.
		/// </summary>
		public double GetBoostValue( BoostQueryType _query ) {
			double value = 0.0;

			var types = TechtreeQueryUtil.Resolve( _query );
			for (int i=0; i<types.Count; i++ ) {
				var list = GetByType( types[i] );
				for (int j=0; j<list.Count; j++ ) {
					var item = list[j];
					int level = item.GetLevel(TransactionDBManager.Instance.ShipData);
					value += item.GetLevelValue(level);
				}
			}

			return value;
		}

		/// <summary>
		/// The same sum as GetBoostValue for a single modifier type, but read from the ship data
		/// that is passed in.
		/// </summary>
		public double GetCurrentValue( TechTreeModifierType _type, ShipData _shipData ) {
			double value = 0.0;
			var list = GetByType( _type );
			for ( int i = 0; i < list.Count; i++ ) {
				var item = list[ i ];
				int level = item.GetLevel( _shipData );
				value += item.GetLevelValue( level );
			}
			return value;
		}

		public TimeSpan TimeToNextResearch( Statistics _statistics, DateTime _timestamp ) {
			var offense = this.TimeToNextResearch( TechtreeEntryConfig.ResearchCategory.OffenseResearch, _statistics, _timestamp );
			var defense = this.TimeToNextResearch( TechtreeEntryConfig.ResearchCategory.DefenseResearch, _statistics, _timestamp );
			var leadership = this.TimeToNextResearch( TechtreeEntryConfig.ResearchCategory.LeadershipResearch, _statistics, _timestamp );

			// A category without a timer gives TimeSpan.MaxValue, which never wins the minimum.
			// Any result above 14 days (1,209,600 seconds) is returned as MaxValue, which includes
			// the case where no category is researching.
			double secondsFromTime = Math.Min( offense.TotalSeconds, defense.TotalSeconds );
			secondsFromTime = Math.Min( secondsFromTime, leadership.TotalSeconds );
			if ( secondsFromTime > ( 60.0 * 60.0 * 24.0 * 14.0 ) ) {
				return TimeSpan.MaxValue;
			}
			return TimeSpan.FromSeconds( secondsFromTime );

		}

		/// <summary>
		/// Timers are keyed by the enum name, for example "OffenseResearch". HasCompletedResearch
		/// treats a time left of zero or less as finished.
		/// </summary>
		public TimeSpan TimeToNextResearch( TechtreeEntryConfig.ResearchCategory _category, Statistics _statistics, DateTime _timestamp ) {
			string category = _category.ToString();
			if ( _statistics.timers.HasEntry( category ) ) {
				return _statistics.timers.GetTimeLeft( category, _timestamp );
			}
			return TimeSpan.MaxValue;
		}

		/// <summary>
		/// Having a timer entry counts as researching, even after its time has run out.
		/// </summary>
		public bool IsResearching( TechtreeEntryConfig.ResearchCategory _category, Statistics _statistics ) {
			string category = _category.ToString();
			return _statistics.timers.HasEntry( category );
		}

		public bool IsResearchimg( Statistics _statistics ) {
			return IsResearching( TechtreeEntryConfig.ResearchCategory.DefenseResearch, _statistics ) ||
					IsResearching( TechtreeEntryConfig.ResearchCategory.LeadershipResearch, _statistics ) ||
					IsResearching( TechtreeEntryConfig.ResearchCategory.OffenseResearch, _statistics );
		}

		/// <summary>
		/// True only when a timer exists and its time left has reached zero or below.
		/// </summary>
		public bool HasCompletedResearch( TechtreeEntryConfig.ResearchCategory _category, Statistics _statistics, DateTime _timestamp ) {
			string category = _category.ToString();
			if ( _statistics.timers.HasEntry( category ) ) {
				return _statistics.timers.GetTimeLeft( category, _timestamp ).TotalSeconds <= 0.0;
			}
			return false;
		}

		public bool HasCompletedResearch( Statistics _statistics, DateTime _timestamp ) {
			return HasCompletedResearch( TechtreeEntryConfig.ResearchCategory.DefenseResearch, _statistics, _timestamp ) ||
					HasCompletedResearch( TechtreeEntryConfig.ResearchCategory.LeadershipResearch, _statistics, _timestamp ) ||
					HasCompletedResearch( TechtreeEntryConfig.ResearchCategory.OffenseResearch, _statistics, _timestamp );
		}
	}
}
