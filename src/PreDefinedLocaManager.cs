/*
 * Loads the predefined localized text configs into a dictionary keyed by id. GetText returns the
 * localized text for an id, or an empty string for an unknown id.
 */
using aldetor.config;
using System.Collections;
using System.Collections.Generic;

namespace aldetor
{
    public class PreDefinedLocaManager
    {
        private static PreDefinedLocaManager instance;

        private Dictionary<string, PredefinedLocaConfig> cache =
            new Dictionary<string, PredefinedLocaConfig>();

        public PreDefinedLocaManager()
        {

        }

        public static PreDefinedLocaManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PreDefinedLocaManager();
                }
                return instance;
            }
        }

        public IEnumerator InitCo()
        {
            AsyncConfigLoader<PredefinedLocaConfig> itemLoader = new AsyncConfigLoader<PredefinedLocaConfig>();
            yield return itemLoader.LoadCo();
            PredefinedLocaConfig[] loca = itemLoader.Data;
            // The cache is rebuilt from scratch on each load. A duplicate id makes Dictionary.Add
            // throw.
            cache.Clear();
            if (loca != null)
            {
                for (int i = 0; i < loca.Length; i++)
                {
                    cache.Add(loca[i].id, loca[i]);
                }
            }      
        }

        public string GetText(string _id)
        {
            if (cache.ContainsKey(_id))
            {
                return cache[_id].Text.LocalizedText;
            }
            return string.Empty;
        }
	}
}
