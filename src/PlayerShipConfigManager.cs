/*
 * Loads the player ship property and ability configs once through a coroutine and serves lookups
 * from them. Properties are keyed by type. Abilities are kept as the loaded array, a type-keyed
 * dictionary, and a list sorted by SortOrder. InitCo has to finish before the ability lookups and
 * AllAbilities give results. The instance is created lazily on first access.
 */
using aldetor.config;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace aldetor
{
    public class PlayerShipConfigManager
    {
        private static PlayerShipConfigManager instance;

        private PlayerShipAbilityConfig[] abilityConfigs;
        private ReadOnlyCollection<PlayerShipAbilityConfig> sortedAbilities;

        /// <summary>
        /// Filled in InitCo and never cleared, so entries from an earlier InitCo call stay.
        /// </summary>
        private readonly Dictionary<ShipPropertyType, PlayerShipPropertyConfig> properties
            = new Dictionary<ShipPropertyType, PlayerShipPropertyConfig>();

        private readonly Dictionary<ShipAbilityType, PlayerShipAbilityConfig> abilities 
            = new Dictionary<ShipAbilityType, PlayerShipAbilityConfig>();
     
        private PlayerShipConfigManager()
        {

        }

        public static PlayerShipConfigManager Instance
        {
            get {
                if (instance == null)
                {
                    instance = new PlayerShipConfigManager();
                }
                return instance;
            }
        }

        public IEnumerator InitCo()
        {
            // load properties
            AsyncConfigLoader<PlayerShipPropertyConfig> propertyLoader = new AsyncConfigLoader<PlayerShipPropertyConfig>();
            yield return propertyLoader.LoadCo();
            PlayerShipPropertyConfig[] propertyConfigs = propertyLoader.Data;
            // When several configs share a Type, the first one loaded is kept and later ones are
            // skipped.
            for (int i = 0; i < propertyConfigs.Length; i++)
            {
                if (!properties.ContainsKey(propertyConfigs[i].Type))
                {
                    properties.Add(propertyConfigs[i].Type, propertyConfigs[i]);
                }
            }

            // Waits to the end of the frame before starting the ability load.
            yield return new WaitForEndOfFrame();

            // load abilities
            AsyncConfigLoader<PlayerShipAbilityConfig> abilityLoader = new AsyncConfigLoader<PlayerShipAbilityConfig>();
            yield return abilityLoader.LoadCo();
            abilityConfigs = abilityLoader.Data;
            abilities.Clear();
            for (int i = 0; i < abilityConfigs.Length; i++)
            {
                // Dictionary.Add throws on a duplicate ability Type, unlike the duplicate check
                // used for properties above.
                abilities.Add(abilityConfigs[i].Type, abilityConfigs[i]);
            }
            List<PlayerShipAbilityConfig> sortableList = new List<PlayerShipAbilityConfig>();
            if (abilities != null)
            {
                for (int i = 0; i < abilityConfigs.Length; i++)
                {
                    // Only configs with an Ability set go into the sorted list, so AllAbilities
                    // can hold fewer entries than abilityConfigs.
                    if (abilityConfigs[i].Ability != null)
                    {
                        sortableList.Add(abilityConfigs[i]);
                    }
                }
            }
            // Ascending SortOrder. List.Sort is not stable, so entries with equal SortOrder may
            // end up in any order.
            sortableList.Sort((_c1, _c2) => _c1.SortOrder.CompareTo(_c2.SortOrder));
            sortedAbilities = sortableList.AsReadOnly();
        }

        public PlayerShipPropertyConfig GetPropertyConfigByType(ShipPropertyType _type)
        {
            if (properties.ContainsKey(_type))
            {
                return properties[_type];
            }
            return null;
        }

        public PlayerShipAbilityConfig GetAbilityConfigByType(ShipAbilityType _type)
        {
            if (abilities.ContainsKey(_type))
            {
                return abilities[_type];
            }
            return null;
        }

        /// <summary>
        /// Linear search that returns the first config with a matching Id, or null if none matches
        /// or InitCo has not loaded yet.
        /// </summary>
        public PlayerShipAbilityConfig GetAbilityConfigById(string _id)
        {
            if (abilityConfigs != null)
            {
                for (int i = 0; i< abilityConfigs.Length; i++)
                {
                    if (abilityConfigs[i].Id == _id)
                    {
                        return abilityConfigs[i];
                    }
                }
            }            
            return null;
        }

        /// <summary>
        /// Returns the first config unlocked by reaching _sector, or null. It reads abilityConfigs
        /// directly, so InitCo must have finished first.
        /// </summary>
        public PlayerShipAbilityConfig GetAbilityUnlock(int _sector)
        {
            for (int i = 0; i < abilityConfigs.Length; i++)
            {
                if (abilityConfigs[i].UnlockType == PlayerShipAbilityConfig.TechUnlockTypes.Sector)
                {
                    if (abilityConfigs[i].UnlockSector == _sector)
                    {
                        return abilityConfigs[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null until InitCo has finished.
        /// </summary>
        public ReadOnlyCollection<PlayerShipAbilityConfig> AllAbilities
        {
            get { return sortedAbilities; }
        }
    }
}
