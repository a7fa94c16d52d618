/*
 * Runs the dark matter shop panel. Reset builds one entry for each non-null slot from
 * BoostManager's shop list and hooks the buttons and the sector event; onObjectReleased unhooks
 * them and destroys the entries. Buying an entry applies a transaction and fades in the slot's
 * replacement entry. The jump button computes the dimension jump rewards and pushes a confirmation
 * screen, whose result triggers the ascent. SetScreenController must be called before any button
 * is used, because every screen is pushed and popped through it.
 */
using System;
using System.Collections.Generic;

using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using aldetor.statistics;
using aldetor.balancing;
using aldetor.tracking;

using UnityEngine;

namespace aldetor.ui {
	
	public class DarkMatterShopUI : MonoBehaviour, IPoolingAware {

		public event Action Close;
	
		public Transform[] Slots;
		
		public GameObject EntryUI;

		public TutorialAwareButton JumpButton;
		
		public TutorialAwareButton InfoButton;

		public IScreen ConfirmJumpScreen;
		public IScreen BoosterInfoScreen;
		
		/// <summary>
		/// Parallel to Slots by index, and null where the matching slot is null.
		/// </summary>
		private DarkMatterShopEntryUI[] entryUI;
		
		private ScreenController screenController;
		
		public void SetScreenController(ScreenController _screenController) {
			screenController = _screenController;
		}
		
		/// <summary>
		/// Unhooks everything Reset hooked and destroys the entry objects, so the next Reset builds
		/// fresh ones.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject) {
			GameProgressManager.Instance.SectorChanged -= onSectorChanged;
			
			InfoButton.Clicked -= this.onInfoButton;
			JumpButton.Clicked -= this.onJumpButton;
			
			if (entryUI != null) {
				for (int i = 0; i < entryUI.Length; i++) {
					if (entryUI[i] != null) {
						UnityEngine.Object.Destroy(entryUI[i].gameObject);
					}
				}
				entryUI = null;
			}
		}
		
		/// <summary>
		/// Also unhooks the sector event when the panel is destroyed without being released.
		/// </summary>
		private void OnDestroy() {
			GameProgressManager.Instance.SectorChanged -= onSectorChanged;
		}
		
		public void Reset() {
			if (Slots != null) {
				entryUI = new DarkMatterShopEntryUI[Slots.Length];
				
				List<PermanentBoostShopEntry> list = BoostManager.Instance.GetShopList();
				for (int i = 0; i < Slots.Length; i++) {
					if (Slots[i] != null) {
						// Shop list entries are taken by slot index, so the list needs at least as
						// many entries as Slots has.
						PermanentBoostShopEntry config = list[i];
						GameObject go = Instantiate(EntryUI, Vector3.zero, Quaternion.identity);
						go.transform.SetParent(Slots[i], false);
						go.transform.localPosition = UnityEngine.Vector3.zero;

						DarkMatterShopEntryUI entry = go.GetComponent<DarkMatterShopEntryUI>();
						entry.SetConfig(config, i);
						entry.Clicked += new Action<PermanentBoostShopEntry, int>(onEntryClicked);

						entryUI[i] = entry;
					}
				}
			}
			
			JumpButton.Clicked += this.onJumpButton;
			InfoButton.Clicked += this.onInfoButton;
			
			onSectorChanged();
			GameProgressManager.Instance.SectorChanged += onSectorChanged;
		}
		
		private void onInfoButton(TutorialAwareButton _tutorialAwareButton) {
			BoosterInfoScreen.Config data = new BoosterInfoScreen.Config();
			// The info screen pops itself through the same screen controller when it closes.
			data.CloseCallback = () => {
				screenController.PopScreen();
			};
			screenController.PushScreen(this.BoosterInfoScreen, data);
		}
		
		private void onSectorChanged() {
			
		}
		
		private void onJumpButton(TutorialAwareButton _button) {
			int currentSector = GameProgressManager.Instance.CurrentSector;
			
			double collectedDrakMatter = WalletManager.Instance.CollectedDrakMatter;
			// The reward is the collected dark matter times the sector's multiplier: for example,
			// 200 collected at multiplier 1.5 gives 300. These values are captured here and reused
			// in the result callback.
			double darkMatterReward = collectedDrakMatter * SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, currentSector);
			double missileStorms = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.MissileStormCount, currentSector);
			int credits = 0;
			
			// In dimension 1 the missile storm reward is fixed at 1, whatever the balancing value
			// is.
			if (GameProgressManager.Instance.Dimension == 1) {
				missileStorms = 1;
			}

			ConfirmDimensionJumpUI.Config confirmJumpConfig = new ConfirmDimensionJumpUI.Config();
			confirmJumpConfig.CollectedDarkMatter = collectedDrakMatter;
			confirmJumpConfig.BossCount = 0;
			// Counts the boss sectors strictly before the current one.
			for (int s = 1; s < currentSector; s++) {
				if (SectorBalancing.Instance.HasBoss(s)) {
					confirmJumpConfig.BossCount++;
				}
			}
			confirmJumpConfig.DarkMatterAmount = darkMatterReward;
			confirmJumpConfig.MissileStormAmount = missileStorms;
			confirmJumpConfig.CreditAmount = credits;

			confirmJumpConfig.CurrentSector = GameProgressManager.Instance.CurrentSector;
			confirmJumpConfig.CurrentBonus = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, currentSector);

			// NextSector is the sector that GetNextValueChange reports for the multiplier,
			// starting from the current sector, and NextBonus is the multiplier at that sector.
			int nextSector = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator).GetNextValueChange(GameProgressManager.Instance.CurrentSector);
			confirmJumpConfig.NextSector = nextSector;
			confirmJumpConfig.NextBonus = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, nextSector);
			
			// The premium jump target is the current sector times the premium factor, rounded
			// down, then moved forward past any boss sectors. Example: sector 45 with factor 0.8
			// gives 36, or 37 if sector 36 has a boss.
			int premiumTargetSector = (int)Math.Floor(GameProgressManager.Instance.CurrentSector * GlobalConfig.Instance.DDrive.PremiumSectorFactor);
			while (SectorBalancing.Instance.HasBoss(premiumTargetSector)) {
				premiumTargetSector++;
			}
			confirmJumpConfig.PremiumSector = premiumTargetSector;
			confirmJumpConfig.PremiumCost = GlobalConfig.Instance.DDrive.PremiumCost;

			confirmJumpConfig.EndedCallback = (ConfirmDimensionJumpUI.DDRiveResult _jumpResult)=>{
				screenController.PopScreen();
				
				// Ascension tracking runs for both jump kinds before any ascent, so numJumps adds
				// 1 to the current Ascensions to count this jump.
				if (_jumpResult == ConfirmDimensionJumpUI.DDRiveResult.FreeJump || _jumpResult == ConfirmDimensionJumpUI.DDRiveResult.PremiumJump) {
					if (GameContext.Instance.HasPointInLifetime) {
						int numUpgrades = ShipManager.Instance.GetLevel(ShipPropertyType.MachineGun) + ShipManager.Instance.GetLevel(ShipPropertyType.Missile)
							+ ShipManager.Instance.GetLevel(ShipPropertyType.Abilities) + ShipManager.Instance.GetLevel(ShipPropertyType.Hull);
						int numDmUpgrades = BoostManager.Instance.GetPermanentBoostCount(BoostType.MachineGunDamageInc, false) + BoostManager.Instance.GetPermanentBoostCount(BoostType.MissileDamageInc, false)
							+ BoostManager.Instance.GetPermanentBoostCount(BoostType.AbilityValueInc, false) + BoostManager.Instance.GetPermanentBoostCount(BoostType.HullInc, false) + BoostManager.Instance.GetPermanentBoostCount(BoostType.CreditsDropInc, false)
							+ BoostManager.Instance.GetPermanentBoostCount(BoostType.DarkMatterDropInc, false);
						int numJumps = GameProgressManager.Instance.Ascensions + 1;
						int sector = GameProgressManager.Instance.CurrentSector;
						TrackingUtility.TrackAscension(numJumps, sector, numUpgrades, numDmUpgrades);
					}
				}
				// Only a free jump clears the UI FX overlay here and starts the ascent, using the
				// rewards computed at click time.
				if (_jumpResult == ConfirmDimensionJumpUI.DDRiveResult.FreeJump) {
					ScreenController.UiFxOverlayInstance.ClearScreens();
					LevelContext.Instance.Ascent(darkMatterReward, missileStorms, credits, 1);
					TrackingUtility.TrackPremiumAscension(GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.Ascensions, "free");
				} else if (_jumpResult == ConfirmDimensionJumpUI.DDRiveResult.PremiumJump) {
				}
			};

			screenController.PushScreen(ConfirmJumpScreen, confirmJumpConfig);
		}
		
		private void onEntryClicked(PermanentBoostShopEntry _permanentBoostConfig, int _slot) {
			// Buys one level of the entry's boost at the entry's cost, and does nothing unless the
			// transaction can be applied.
			BuyDarkMatterUpgradeTransaction transaction = new BuyDarkMatterUpgradeTransaction(true);
			transaction.AddUpgrade(_permanentBoostConfig.Type, 1, _permanentBoostConfig.Cost);
			if (TransactionDBManager.Instance.CanApply(transaction)) {
				TransactionDBManager.Instance.ApplyTransaction(transaction);
				ShopStatistics.Instance.AddPurchase("DM_" + _permanentBoostConfig.Type + "_" + _permanentBoostConfig.CountingNumber);
				
				// BoostManager supplies the entry that replaces the bought one in this slot.
				PermanentBoostShopEntry boost = BoostManager.Instance.OnPremanentBoostBought(_slot);
				
				// The old entry loses its Clicked handler and the new one gets none until FadeIn
				// ends, so the slot cannot be bought again mid-animation. The null checks cover a
				// release during either fade.
				entryUI[_slot].Clicked -= new Action<PermanentBoostShopEntry, int>(onEntryClicked);
				entryUI[_slot].FadeOut(() => {
					if (entryUI != null && entryUI[_slot] != null) {
						UnityEngine.Object.Destroy(entryUI[_slot].gameObject);
						GameObject go = Instantiate(EntryUI, Vector3.zero, Quaternion.identity);
						go.transform.SetParent(Slots[_slot], false);
						go.transform.localPosition = UnityEngine.Vector3.zero;

						DarkMatterShopEntryUI newEntryUI = go.GetComponent<DarkMatterShopEntryUI>();
						newEntryUI.SetConfig(boost, _slot);
						entryUI[_slot] = newEntryUI;
						
						// The state is saved once the replacement entry is in place.
						BoostManager.Instance.SaveState();

						entryUI[_slot].FadeIn(() => {
							if (entryUI != null && entryUI[_slot] != null) {
								entryUI[_slot].Clicked += new Action<PermanentBoostShopEntry, int>(onEntryClicked);
							}
						});
					}
				});
			}
		}
	}
}
