/*
 * Decides ship-part fragment drops and scrap conversions from the global fragment configuration
 * and the player's sector progress. getPossibleByType gathers candidate parts per type. It filters
 * them by each rarity's drop sector, by how many parts of that type and rarity are already
 * unlocked, and optionally by whether a part has reached its fragment maximum. ChooseLevelDrop and
 * ChooseBoosterDrop then pick one candidate with a roulette roll weighted by per-rarity
 * probability, and ChooseScrapAmount does the same over rarities alone. The optional dictionary
 * adds pending fragment counts, keyed by part id, on top of the collected counts.
 */
using System;
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.statemachine;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.Events;

namespace aldetor {
	public class ShipPartBoosterHelper {
		
		public static bool FragmentsEnabled {
			get { return (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.ShipFragments.UnlockSector); }
		}

		public static bool ScrapEnabled {
			get { return (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.ShipFragments.ScrapUnlockSecor); }
		}

		/// <summary>
		/// Compares Random.value with the scrap probability after BoostHelper applies boosts, using
		/// the offline probability when _offline is set. For example, a boosted probability of 0.3
		/// converts the part when the roll is below 0.3.
		/// </summary>
		public static bool ConvertShipPartToScrap(bool _offline) {
			
			float prob = UnityEngine.Random.value;
			float origProb = GlobalConfig.Instance.ShipFragments.ScrapProbability;
			if (_offline) {
				origProb = GlobalConfig.Instance.ShipFragments.OfflineScrapProbability;
			}
			double shipPartScrapProb = BoostHelper.CalculateBoostedValue(
				origProb, BoostQueryType.ScrapProbability
			);
			
			return (prob < shipPartScrapProb);
		}
		
		/// <summary>
		/// Counts the parts of this type and rarity whose tier 0 is unlocked by their collected
		/// fragments plus any pending count in _ctx for the same id.
		/// </summary>
		private static int getUnlockedCount(ShipPartType _type, ShipPartRarity _rarity, Dictionary<string, int> _ctx = null) {
			var byTypeRarity = ShipPartManager.Instance.GetByTypeAndRarity(_type, _rarity);
			var shipMgr = ShipManager.Instance;
			
			int count = 0;
			for (int i=0; i<byTypeRarity.Count; i++) {
				var shipPart = byTypeRarity[i];
				int partFragments = shipMgr.GetCollectedFragments(shipPart.Id);

				if (_ctx != null && _ctx.ContainsKey(shipPart.Id)) {
					partFragments += _ctx[shipPart.Id];
				}

				bool isUnlocked = shipPart.Modifier.IsTierUnlocked(partFragments, 0);
				if (isUnlocked) {
					count++;
				}
			}
		
			return count;
		}
	
		/// <summary>
		/// Rarities whose drop sector is above _sector are skipped entirely. getUnlockedCount is
		/// called here without _ctx, so the unlock count reflects collected fragments only.
		/// </summary>
		private static List<ShipPartConfig> getPossibleByType(ShipPartType _type, Dictionary<string, int> _ctx, int _sector, bool _preventMaxed) {
			var possibles = new List<ShipPartConfig>();
			
			var parts = ShipPartManager.Instance;
			var shipMgr = ShipManager.Instance;
		
			var frags = GlobalConfig.Instance.ShipFragments;
		
			var allRarities = System.Enum.GetValues(typeof(ShipPartRarity));
			
			foreach (ShipPartRarity rarity in allRarities) {
				int dropSector = frags.GetDropSector(rarity);
				if (dropSector <= _sector) {
					int unlockedCount = getUnlockedCount(_type, rarity);

					var byTypeRarity = parts.GetByTypeAndRarity(_type, rarity);
					for (int i=0; i<byTypeRarity.Count; i++) {
						var shipPart = byTypeRarity[i];
						
						bool conditionsChecked = false;
						// A part is excluded when it needs more unlocked parts of its type and
						// rarity than are unlocked now. For example, NeededUnlocked 2 with 1
						// unlocked excludes it.
						conditionsChecked |= (shipPart.NeededUnlocked > unlockedCount);
					
						// With _preventMaxed set, parts whose collected plus pending fragments
						// already reach MaxFragments are excluded as well.
						if (_preventMaxed) {
							int partFragments = shipMgr.GetCollectedFragments(shipPart.Id);
							if (_ctx != null && _ctx.ContainsKey(shipPart.Id)) {
								partFragments += _ctx[shipPart.Id];
							}
							conditionsChecked |= (shipPart.Modifier.MaxFragments <= partFragments);
						}
						
						if (!conditionsChecked) {
							possibles.Add(shipPart);
						}
					}
				}
			}
			
			return possibles;
		}

		public static ShipPartConfig ChooseLevelDrop(Dictionary<string, int> _ctx = null) {
			var frags = GlobalConfig.Instance.ShipFragments;
		
			int currentSector = GameProgressManager.Instance.CurrentSector;

			// Step 1 - Check for fragment drop-order
			int collected = ShipManager.Instance.CollectedFragments;
			var dropOrder = frags.FragmentDropOrder;
			// While the total collected fragment count is below the length of the configured drop
			// order, the drop is fixed: with n fragments collected, entry n is returned. With 3
			// entries, the first three drops follow the list.
			if (collected < dropOrder.Count) {
				return (dropOrder[collected]);
			}
		
		
			// Step 2 - Pure-random fragments
			var possibles = new List<ShipPartConfig>();
			
			// Maxed parts are not filtered out here. Instead, a roll that lands on a maxed part
			// yields null below, so nothing drops and no reroll happens.
			possibles.AddRange(getPossibleByType(ShipPartType.Cockpit, _ctx, currentSector, false));
			possibles.AddRange(getPossibleByType(ShipPartType.Jet, _ctx, currentSector, false));
			possibles.AddRange(getPossibleByType(ShipPartType.Wing, _ctx, currentSector, false));
			
			// Weight is summed per candidate, so a rarity with many eligible parts gets
			// proportionally more total weight.
			float sum = 0f;
			for (int i=0; i<possibles.Count; i++) {
				sum += frags.GetProbability(possibles[i].Rarity);
			}
			
			// Roulette pick: weights 5, 3 and 2 give a sum of 10, and a roll of 6.5 passes 5 and
			// stops at 8, choosing the second entry. With no candidates the sum is 0, the loop
			// does not run and null is returned.
			float rolled = UnityEngine.Random.Range(0f, sum);
			sum = 0f;
			
			for (int i=0; i<possibles.Count; i++) {
				sum += frags.GetProbability(possibles[i].Rarity);
				if (rolled <= sum) { 
					int partFragments = ShipManager.Instance.GetCollectedFragments(possibles[i].Id);
					if (_ctx != null && _ctx.ContainsKey(possibles[i].Id)) {
						partFragments += _ctx[possibles[i].Id];
					}
					if (possibles[i].Modifier.MaxFragments <= partFragments) {
						return (null);
					}
					else {
						return (possibles[i]); 
					}
				}
			}
			
			return (null);
		}
		
		
		/// <summary>
		/// Uses the highest sector reached rather than the current one, and removes maxed parts
		/// before rolling. Any part it returns is therefore below its maximum, and it returns null
		/// when no candidate remains.
		/// </summary>
		public static ShipPartConfig ChooseBoosterDrop(Dictionary<string, int> ctx = null) {
			var frags = GlobalConfig.Instance.ShipFragments;
			int highestSector = GameProgressManager.Instance.HighestSector;
			
			var possibles = new List<ShipPartConfig>();
			
			possibles.AddRange(getPossibleByType(ShipPartType.Cockpit, ctx, highestSector, true));
			possibles.AddRange(getPossibleByType(ShipPartType.Jet, ctx, highestSector, true));
			possibles.AddRange(getPossibleByType(ShipPartType.Wing, ctx, highestSector, true));
			
			float sum = 0f;
			for (int i=0; i<possibles.Count; i++) {
				sum += frags.GetProbability(possibles[i].Rarity);
			}
			
			float rolled = UnityEngine.Random.Range(0f, sum);
			sum = 0f;
			
			for (int i=0; i<possibles.Count; i++) {
				sum += frags.GetProbability(possibles[i].Rarity);
				if (rolled <= sum) { 
					return (possibles[i]);
				}
			}
			return null;
		}
		
		public static int GetScrapForShipPart(ShipPartConfig _shipPart) {
			return (GlobalConfig.Instance.ShipFragments.GetScrapAmount(_shipPart.Rarity));
		}
		
		/// <summary>
		/// Picks one rarity among those whose drop sector is at most the current sector, weighted
		/// by rarity probability, and returns that rarity's scrap amount. Returns 0 when no rarity
		/// qualifies.
		/// </summary>
		public static int ChooseScrapAmount() {
			int currentSector = GameProgressManager.Instance.CurrentSector;
			var frags = GlobalConfig.Instance.ShipFragments;
			
			float sum = 0f;
			var allRarities = System.Enum.GetValues(typeof(ShipPartRarity));
			
			List<ShipPartRarity> possibles = new List<ShipPartRarity>();
			foreach (ShipPartRarity rarity in allRarities) {
				int dropSector = frags.GetDropSector(rarity);
				if (dropSector <= currentSector) {
					sum += frags.GetProbability(rarity);
					possibles.Add(rarity);
				}
			}
			
			float rolled = UnityEngine.Random.Range(0f, sum);
			sum = 0f;
			
			for (int i=0; i<possibles.Count; i++) {
				ShipPartRarity rarity = possibles[i];
				sum += frags.GetProbability(rarity);
				
				if (rolled <= sum) {
					return frags.GetScrapAmount(rarity);
				}
			}
			
			return (0);
		}
	}
}
