/*
 * Simulates ship-part drops from level play, offline progression and three booster tiers, and
 * builds up drawn fragments per part id plus a scrap total. Callers read the results back through
 * DrawnShipParts and Scrap. Fragment counts start from ShipManager's collected counts and live in
 * a local cache that each drawn fragment raises, so later draws see earlier results when checking
 * unlocks and caps. Every weighted pick uses the same method: sum the rarity probabilities, roll a
 * value in that range, then walk the running sum.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;

namespace aldetor {
	public class ShipPartBoosterSimulator {
		private double scrap = 0.0;
		/// <summary>
		/// Holds fragment counts as the simulation sees them. Each count is seeded from ShipManager
		/// on first lookup and afterwards only grows through addFragmentToCache.
		/// </summary>
		private Dictionary<String, int> fragmentCache = new Dictionary<string, int>();
		private Dictionary<String, int> drawnParts = new Dictionary<string, int>();
		/// <summary>
		/// Set at construction, so every IsDateEnabled check in one simulator uses the same moment.
		/// </summary>
		private DateTime time = DateTime.Now;

		private int getFragmentCount(string _id) {
			if(!fragmentCache.ContainsKey(_id)) {
				int fragCount = ShipManager.Instance.GetCollectedFragments(_id);
				fragmentCache.Add(_id, fragCount);
			}
			return fragmentCache[_id];
		}

		private void addFragmentToCache(string _id, int _count) {
			if(!fragmentCache.ContainsKey(_id)) {
				int fragCount = ShipManager.Instance.GetCollectedFragments(_id);
				fragmentCache.Add(_id, fragCount);
			}
			fragmentCache[_id] += _count;
		}

		/// <summary>
		/// Copies the pairs into a new list, so callers cannot change drawnParts through it.
		/// </summary>
		public List<KeyValuePair<String, int>> DrawnShipParts {
			get {
				List<KeyValuePair<string, int>> res = new List<KeyValuePair<string, int>>();
				foreach(KeyValuePair<string, int> shipPartVal in drawnParts) {
					res.Add(new KeyValuePair<string, int>(shipPartVal.Key, shipPartVal.Value));
				}
				return res;
			}
		}

		private void addFragment(string _id) {
			if(!drawnParts.ContainsKey(_id)) {
				drawnParts.Add(_id, 0);
			}
			drawnParts[_id]++;
			addFragmentToCache(_id, 1);
		}

		public double Scrap {
			get {
				return scrap;
			}
		}

		private void addScrap(double _amount) {
			scrap += _amount;
		}

		/// <summary>
		/// Counts the parts of this type and rarity for which Modifier.IsTierUnlocked holds at the
		/// simulated fragment count with 0 as its second argument.
		/// </summary>
		private int getUnlockedCount(ShipPartType _type, ShipPartRarity _rarity) {
			List<ShipPartConfig> configList = ShipPartManager.Instance.GetByTypeAndRarity(_type, _rarity);

			int collectionCount = 0;
			for(int i = 0; i < configList.Count; ++i) {
				ShipPartConfig config = configList[i];

				int fragCount = getFragmentCount(config.Id);
				bool hasUnlock = config.Modifier.IsTierUnlocked(fragCount, 0);
				if(hasUnlock) {
					collectionCount++;
				}
			}
			return collectionCount;
		}

		/// <summary>
		/// Gathers parts of one type across each rarity whose drop sector is at most _sector. A
		/// part is dropped from the list if it needs more unlocked parts of its type and rarity
		/// than are counted, if it is not date-enabled, or, with _preventMaxed, if its simulated
		/// fragments already reach MaxFragments.
		/// </summary>
		private List<ShipPartConfig> getPossibleByType(ShipPartType _type, int _sector, bool _preventMaxed) {
			List<ShipPartConfig> res = new List<ShipPartConfig>();
			ShipPartManager manager = ShipPartManager.Instance;
			ShipFragmentConfig fragmentConfig = GlobalConfig.Instance.ShipFragments;

			Array rarityTypes = Enum.GetValues(typeof(ShipPartRarity));
			foreach(ShipPartRarity rarity in rarityTypes) {

				int dropSector = fragmentConfig.GetDropSector(rarity);
				if(dropSector <= _sector) {
					int unlockedCount = getUnlockedCount(_type, rarity);//based on collection

					List<ShipPartConfig> configList = manager.GetByTypeAndRarity(_type, rarity);
					for(int i = 0; i < configList.Count; ++i) {
						ShipPartConfig config = configList[i];
						bool prevent = false;
						prevent |= config.NeededUnlocked > unlockedCount;

						if(!config.IsDateEnabled(time)) {
							prevent = true;
						}

						if(_preventMaxed) {
							int fragCount = getFragmentCount(config.Id);
							prevent |= config.Modifier.MaxFragments <= fragCount;
						}

						if(!prevent) {
							res.Add(config);
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Returns date-enabled Cockpit, Jet and Wing parts of one rarity that are still below
		/// MaxFragments. No sector or unlock checks apply here.
		/// </summary>
		private List<ShipPartConfig> getPossibleByRarity(ShipPartRarity _rarity) {
			List<ShipPartConfig> res = new List<ShipPartConfig>();
			ShipPartManager manager = ShipPartManager.Instance;
			List<ShipPartConfig> configList = manager.GetByTypeAndRarity(ShipPartType.Cockpit, _rarity);
			configList.AddRange(manager.GetByTypeAndRarity(ShipPartType.Jet, _rarity));
			configList.AddRange(manager.GetByTypeAndRarity(ShipPartType.Wing, _rarity));
			for(int i = 0; i < configList.Count; ++i) {
				ShipPartConfig config = configList[i];
				if(!config.IsDateEnabled(time)) {
					continue;
				}

				int fragCount = getFragmentCount(config.Id);
				if(config.Modifier.MaxFragments > fragCount) {
					res.Add(config);
				}
			}

			return res;
		}

		/// <summary>
		/// While the player's real collected count is below the length of FragmentDropOrder, the
		/// drop comes from that fixed order. Example: 3 collected with 5 entries returns entry 3.
		/// </summary>
		private ShipPartConfig ChooseLevelDrop(int _sector) {
			ShipFragmentConfig fragmentConfig = GlobalConfig.Instance.ShipFragments;
			int collectedFrags = ShipManager.Instance.CollectedFragments;
			List<ShipPartConfig> fragmentOrder = fragmentConfig.FragmentDropOrder;
			if(collectedFrags < fragmentOrder.Count) {
				return fragmentOrder[collectedFrags];
			}

			List<ShipPartConfig> possibleDrops = new List<ShipPartConfig>();
			possibleDrops.AddRange(getPossibleByType(ShipPartType.Cockpit, _sector, false));
			possibleDrops.AddRange(getPossibleByType(ShipPartType.Jet, _sector, false));
			possibleDrops.AddRange(getPossibleByType(ShipPartType.Wing, _sector, false));

			// Worked example: with a Common at weight 10 and a Rare at 5 the sum is 15, and a roll
			// of 12 passes 10 and stops at 15, picking the Rare. An empty list rolls in 0..0 and
			// returns null.
			float probabilitySum = 0f;
			for(int i = 0; i < possibleDrops.Count; ++i) {
				probabilitySum += fragmentConfig.GetProbability(possibleDrops[i].Rarity);
			}

			float randomProbVal = UnityEngine.Random.Range(0f, probabilitySum);
			probabilitySum = 0f;

			for(int i = 0; i < possibleDrops.Count; ++i) {
				probabilitySum += fragmentConfig.GetProbability(possibleDrops[i].Rarity);
				if(randomProbVal <= probabilitySum) {
					// Maxed parts stay in this pool because _preventMaxed was false, so landing on
					// one gives no drop rather than a re-roll.
					int fragCount = getFragmentCount(possibleDrops[i].Id);
					if(possibleDrops[i].Modifier.MaxFragments <= fragCount) {
						return null;
					}
					return possibleDrops[i];
				}
			}
			return null;
		}

		//Returns scrap amount
		private int chooseScrapAmount(int _sector, bool _offline) {
			ShipFragmentConfig fragmentConfig = GlobalConfig.Instance.ShipFragments;
			float probabilitySum = 0f;
			List<ShipPartRarity> possibleDrops = new List<ShipPartRarity>();
			foreach(ShipPartRarity rarity in Enum.GetValues(typeof(ShipPartRarity))) {
				int dropSector = fragmentConfig.GetDropSector(rarity);
				if(dropSector <= _sector) {
					probabilitySum += fragmentConfig.GetProbability(rarity);
					possibleDrops.Add(rarity);
				}
			}

			float randomProbVal = UnityEngine.Random.Range(0f, probabilitySum);
			probabilitySum = 0f;

			for(int i = 0; i < possibleDrops.Count; ++i) {
				ShipPartRarity rarity = possibleDrops[i];
				probabilitySum += fragmentConfig.GetProbability(rarity);
				if(randomProbVal <= probabilitySum) {
					if(_offline) {
						return Mathf.FloorToInt(fragmentConfig.GetScrapAmount(rarity) * fragmentConfig.OfflineScrapFactor);
					} else {
						return fragmentConfig.GetScrapAmount(rarity);
					}
				}
			}
			return 0;
		}

		private bool isScrapEnabled(int _highestSector) {
			return _highestSector >= GlobalConfig.Instance.ShipFragments.ScrapUnlockSecor;
		}

		private bool areFragmentsEnabled(int _highestSector) {
			return _highestSector >= GlobalConfig.Instance.ShipFragments.UnlockSector;
		}

		/// <summary>
		/// Rolls Random.value against the scrap probability, or its offline variant, after
		/// BoostHelper applies ScrapProbability boosts. A boosted value above 1 always converts.
		/// </summary>
		private bool convertShipPartToScrap(bool _offline) {
			float val = UnityEngine.Random.value;
			float probability = GlobalConfig.Instance.ShipFragments.ScrapProbability;
			if(_offline) {
				probability = GlobalConfig.Instance.ShipFragments.OfflineScrapProbability;
			}
			double boostedProbability = BoostHelper.CalculateBoostedValue(probability, BoostQueryType.ScrapProbability, null);
			return val < boostedProbability;
		}

		private static int getScrapForShipPart(ShipPartConfig _shipPart) {
			return GlobalConfig.Instance.ShipFragments.GetScrapAmount(_shipPart.Rarity);
		}

		/// <summary>
		/// Below the fragment unlock sector nothing happens. A chosen part becomes scrap when scrap
		/// is unlocked and the roll succeeds, and a fragment otherwise. With no part chosen,
		/// unlocked scrap still grants the scrap amount of a random rarity.
		/// </summary>
		public void DrawInLevel(int _sector, int _highestSector) {
			if(areFragmentsEnabled(_highestSector)) {
				ShipPartConfig dropConfig = ChooseLevelDrop(_sector);
				if(dropConfig != null) {
					if(isScrapEnabled(_highestSector) && convertShipPartToScrap(false)) {
						int scrapForDrop = getScrapForShipPart(dropConfig);
						addScrap(scrapForDrop);
					} else {
						addFragment(dropConfig.Id);
					}
				} else if(isScrapEnabled(_highestSector)) {
					int amount = chooseScrapAmount(_sector, false);
					scrap += amount;
				}
			}
		}

		/// <summary>
		/// Uses the same branching as DrawInLevel but without the fragment unlock gate, taking its
		/// scrap settings from ShipPartBoosterHelper and using the offline scrap rules.
		/// </summary>
		public void DrawOfflineProgression(int _sector) {
			ShipPartConfig dropConfig = ChooseLevelDrop(_sector);
			if(dropConfig != null) {
				if(ShipPartBoosterHelper.ScrapEnabled && ShipPartBoosterHelper.ConvertShipPartToScrap(true)) {
					int scrapForDrop = ShipPartBoosterHelper.GetScrapForShipPart(dropConfig);
					addScrap(scrapForDrop);
				} else {
					addFragment(dropConfig.Id);
				}
			} else if(ShipPartBoosterHelper.ScrapEnabled) {
				int amount = chooseScrapAmount(_sector, true);
				scrap += amount;
			}
		}

		/// <summary>
		/// Adds up the fragments each pooled part still lacks before reaching MaxFragments.
		/// Example: two parts with a maximum of 10 holding 4 and 9 give 6 + 1 = 7.
		/// </summary>
		private int getDrawsLeft(ShipPartRarity _rarity) {
			int res = 0;
			List<ShipPartConfig> possibleDrops = getPossibleByRarity(_rarity);
			for(int i = 0; i < possibleDrops.Count; ++i) {
				ShipPartConfig partConfig = possibleDrops[i];
				res += partConfig.Modifier.MaxFragments - getFragmentCount(partConfig.Id);
			}
			return res;
		}

		/// <summary>
		/// Rare counts toward both the Ultimate and Advanced totals, matching the pools those
		/// boosters draw from.
		/// </summary>
		public int UltimateBoosterDrawsLeft {
			get {
				return getDrawsLeft(ShipPartRarity.Rare) +
						getDrawsLeft(ShipPartRarity.Elite);
			}
		}

		public int AdvancedBoosterDrawsLeft {
			get {
				return getDrawsLeft(ShipPartRarity.Advanced) +
						getDrawsLeft(ShipPartRarity.Rare);
			}
		}

		public int CommonBoosterDrawsLeft {
			get {
				return getDrawsLeft(ShipPartRarity.Common);
			}
		}

		/// <summary>
		/// Runs the same weighted roll as ChooseLevelDrop. An empty list, or a roll that lands on a
		/// maxed part, returns null, so the booster adds nothing.
		/// </summary>
		private ShipPartConfig drawFromList(List<ShipPartConfig> _partList) {
			ShipFragmentConfig fragmentConfig = GlobalConfig.Instance.ShipFragments;
			float probabilitySum = 0f;
			for(int i = 0; i < _partList.Count; ++i) {
				probabilitySum += fragmentConfig.GetProbability(_partList[i].Rarity);
			}

			float randomProbVal = UnityEngine.Random.Range(0f, probabilitySum);
			probabilitySum = 0f;

			for(int i = 0; i < _partList.Count; ++i) {
				probabilitySum += fragmentConfig.GetProbability(_partList[i].Rarity);
				if(randomProbVal <= probabilitySum) {
					int fragCount = getFragmentCount(_partList[i].Id);
					if(_partList[i].Modifier.MaxFragments <= fragCount) {
						return null;
					}
					return _partList[i];
				}
			}
			return null;
		}

		public void DrawUltimateBooster() {
			List<ShipPartConfig> possibleDrops = getPossibleByRarity(ShipPartRarity.Rare);
			possibleDrops.AddRange(getPossibleByRarity(ShipPartRarity.Elite));
			ShipPartConfig res = drawFromList(possibleDrops);
			if(res != null) {
				addFragment(res.Id);
			}
		}

		public void DrawAdvancedBooster() {
			List<ShipPartConfig> possibleDrops = getPossibleByRarity(ShipPartRarity.Advanced);
			possibleDrops.AddRange(getPossibleByRarity(ShipPartRarity.Rare));
			ShipPartConfig res = drawFromList(possibleDrops);
			if(res != null) {
				addFragment(res.Id);
			}
		}

		public void DrawCommonBooster() {
			List<ShipPartConfig> possibleDrops = getPossibleByRarity(ShipPartRarity.Common);
			ShipPartConfig res = drawFromList(possibleDrops);
			if(res != null) {
				addFragment(res.Id);
			}
		}
	}
}
