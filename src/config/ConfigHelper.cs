using UnityEngine;

namespace aldetor.config
{
    /// <summary>
    /// Config lookups for editor actions on config assets (EventRewardListConfig's context menu),
    /// which run without the game's managers being initialised. Reads the assets straight from
    /// Resources on first use.
    /// </summary>
    public class ConfigHelper
    {
        private static ConfigHelper instance;

        public readonly ShipPartLookup shipParts = new ShipPartLookup();

        public static ConfigHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigHelper();
                }
                return instance;
            }
        }

        public class ShipPartLookup
        {
            private ShipPartConfig[] configs;

            /// <summary>
            /// The first ship part with this id, or null.
            /// </summary>
            public ShipPartConfig GetById(string _id)
            {
                if (configs == null)
                {
                    configs = Resources.LoadAll<ShipPartConfig>(string.Empty);
                }
                for (int i = 0; i < configs.Length; i++)
                {
                    if (configs[i].Id == _id)
                    {
                        return configs[i];
                    }
                }
                return null;
            }
        }
    }
}
