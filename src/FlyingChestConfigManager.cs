/*
 * Lazily created holder for the flying chest configurations. InitCo loads them asynchronously and
 * replaces the list; after that, AllChestConfigs exposes it read-only and GetById searches it.
 * Before InitCo finishes, the list is empty and every lookup returns null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using aldetor.config;

namespace aldetor
{
    public class FlyingChestConfigManager
    {
        private static FlyingChestConfigManager instance;

        private FlyingChestConfigManager()
        {
        }

        public static FlyingChestConfigManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FlyingChestConfigManager();
                }
                return instance;
            }
        }

        private List<FlyingChestConfig> chestConfigs = new List<FlyingChestConfig>();

        public ReadOnlyCollection<FlyingChestConfig> AllChestConfigs
        {
            get
            {
                // The wrapper views the list current at call time; one taken before InitCo
                // completes keeps showing the old list.
                return chestConfigs.AsReadOnly();
            }
        }

        public IEnumerator InitCo()
        {
            var configLoader = new AsyncConfigLoader<FlyingChestConfig>();
            yield return configLoader.LoadCo();
            this.chestConfigs = new List<FlyingChestConfig>(configLoader.Data);
        }

        public FlyingChestConfig GetById(string _id)
        {
            // Linear search returning the first config whose Id matches, or null.
            for (int i=0; i<chestConfigs.Count; ++i)
            {
                if (chestConfigs[i].Id == _id)
                {
                    return chestConfigs[i];
                }
            }
            return null;
        }
    }
}
