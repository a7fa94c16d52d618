/*
 * Loads level background configs in a coroutine and answers lookups by name or by sector from the
 * loaded array, held in a lazily created singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using aldetor.config;

namespace aldetor {
	public class LevelBackgroundConfigManager {
		private static LevelBackgroundConfigManager instance;

		private LevelBackgroundConfig[] backgroundConfigs;

		private LevelBackgroundConfigManager() {
			
		}

		public static LevelBackgroundConfigManager Instance {
			get {
				if(instance == null) {
					instance = new LevelBackgroundConfigManager();
				}

				return instance;
			}
		}

		public IEnumerator InitCo() {

			AsyncConfigLoader<LevelBackgroundConfig> loader = new AsyncConfigLoader<LevelBackgroundConfig>();
			yield return loader.LoadCo();

			backgroundConfigs = loader.Data;
		}

		/// <summary>
		/// Returns the first config whose name matches, or null. InitCo must have finished, since
		/// the array is null until then.
		/// </summary>
		public LevelBackgroundConfig GetByName(string _name) {
			for(int i = 0; i < backgroundConfigs.Length; i++) {
				if(backgroundConfigs[i].name == _name) {
					return backgroundConfigs[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Collects every config whose Sectors contain the sector, in array order. The list is
		/// empty, not null, when none match.
		/// </summary>
		public List<LevelBackgroundConfig> GetBySector(int _sector) {
			List<LevelBackgroundConfig> configs = new List<LevelBackgroundConfig>();

			for(int i = 0; i < backgroundConfigs.Length; i++) {
				if(backgroundConfigs[i].Sectors.ContainsSector(_sector)) {
					configs.Add(backgroundConfigs[i]);
				}
			}

			return configs;
		}
	}
}
