/*
 * Shows the rewards earned while the game was away and books them once the player takes them.
 * Awake measures the time since GameContext's idle suspend time, caps it or replaces it with a
 * fixed time-warp span, runs an OfflineSimulator over that span and keeps the results in fields.
 * Start fills the labels with starting values and plays the intro clip. Update then counts
 * credits, time and progress up, and after the outro it switches to the Level lifecycle state.
 * onTakeButton, reached by the button or the back key, builds one OfflineProgressionTransaction_v2
 * from those fields and applies it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using aldetor.tracking;
using aldetor.transaction;
using aldetor.util;
using aldetor.balancing;
using aldetor.config;

namespace aldetor.ui
{
	/// <summary>
	/// StartClip and EndClip play through the required Animation component, and Update polls
	/// isPlaying to move to the next state.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class IdleRewardScreen : MonoBehaviour
	{
		[Header("Animations")]
		public AnimationClip StartClip;
		public AnimationClip EndClip;
		public IdleRewardAdUI adUI;
		
		[Header("Items")]
		public Prefetchable LoadingSpinner;
		public LocalizableText CreditsLabel;
		public LocalizableText BossLabel;
		public LocalizableText SectorsLabel;
		public LocalizableText OfflineTimeLabel;
		public LocalizableText MaxTimeLabel;
		public ProgressBar TimeProgressBar;
		public Button TakeButton;
		

		private Animation animationComp;
		
		private State state = State.FadeIn;
		public enum State
		{
			FadeIn,
			WaitForUser,
			FadeOut,
			WatchingAd,
			Ended
		}
		
		/// <summary>
		/// progressEasing runs from 0 to 1 and scales credits, offline time and the progress bar.
		/// creditsDoublerEasing runs from idleMoney to three times that after an ad. Each is set to
		/// null once its end is reached, so Update stops writing its labels.
		/// </summary>
		private DoubleEasing progressEasing;
		private DoubleEasing creditsDoublerEasing;
		
		//business
		private double idleMoney;
		private double idleCollectedDarkMatter;
		/// <summary>
		/// idleTime is the simulated span in seconds, after the cap. offlineTime is the uncapped
		/// span shown on the label. With a time warp, both equal the warp span.
		/// </summary>
		private double idleTime;
		private double offlineTime;
		private double idleTimePercentage;
		private List<int> bossWins;
		private Boolean discardHyperDrive;
		private int newSector;
		private int enemiesLeft;
		private int enemiesKilled;
		private int bossesKilled;
		/// <summary>
		/// Guards onTakeButton so the transaction is applied once, even if both the button and the
		/// back key fire.
		/// </summary>
		private Boolean taken;
		private int travelledSectors;
		private Boolean adWatched = false;
		private Boolean isTimeWarp = false;
		private WalletManager.ConsumableItemType timewarpItem;

		void Awake()
		{
			animationComp = GetComponent<Animation>();
			
			//calculate idle time
			GameContext c = GameContext.Instance;
			// If the suspend time lies in the future the span is negative, so it becomes 0.
			idleTime = DateTime.UtcNow.Subtract(GameContext.Instance.IdleSuspendtime).TotalSeconds;
			if (idleTime < 0)
				idleTime = 0;
			offlineTime = idleTime;
			// The base cap is 28800 seconds, raised by OfflineProgressionTime boosts. Example:
			// with a cap of 28800, being away 36000 s gives idleTime 28800 and percentage 1, while
			// 14400 s gives 0.5.
			double maxTime = BoostHelper.CalculateBoostedValue(28800d, BoostQueryType.OfflineProgressionTime);
			if (idleTime >= maxTime)
				idleTime = maxTime;
			idleTimePercentage = (float)(idleTime / maxTime);

			isTimeWarp = false;
			// A time-warp item requested under USE_TIMEWARP replaces the measured span rather than
			// adding to it, and only while the wallet still holds one. Otherwise the real span
			// stays. The default passed to Get is not reached, because Has is checked first.
			if ( InterSceneContext.Instance.Has<WalletManager.ConsumableItemType>("USE_TIMEWARP"))
			{
				timewarpItem = InterSceneContext.Instance.Get<WalletManager.ConsumableItemType>("USE_TIMEWARP", WalletManager.ConsumableItemType.Credits_x2_4h);

				//adjust idle time when using timewarp item
				if (timewarpItem == WalletManager.ConsumableItemType.TimeWarp_4h)
				{
					if (WalletManager.Instance.GetItemCount(timewarpItem) > 0)
					{
						idleTime = 14400d;
						offlineTime = idleTime;
						idleTimePercentage = 1;
						isTimeWarp = true;
					}
				}
				if (timewarpItem == WalletManager.ConsumableItemType.TimeWarp_12h)
				{
					if (WalletManager.Instance.GetItemCount(timewarpItem) > 0)
					{
						idleTime = 43200d;
						offlineTime = idleTime;
						idleTimePercentage = 1;
						isTimeWarp = true;
					}
				}
			}

			//simulate
			OfflineSimulator sm = new OfflineSimulator();
			// Seeds the simulation with the current sector, the highest sector and the enemies
			// left. Only a time warp lets it fight new bosses.
			sm.SetSectorData(GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.HighestSector, GameProgressManager.Instance.LeftEnemiesInSector);
			sm.FightNewBosses = false;
			if(isTimeWarp)
				sm.FightNewBosses = true;

			// Ship stats carry permanent boosts only. The three temporary boosts go in separately,
			// each with its remaining time.
			double mgDmgBase = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.MachineGun);
			double mgDmg = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(mgDmgBase, BoostQueryType.MachineGunDamage);
			double hullBase = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Hull);
			double hull = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(hullBase, BoostQueryType.Hull);
			sm.SetShipData(mgDmg, hull);

			sm.SetTemporaryBoostData(BoostManager.TemporaryBoostType.Credits_x2,  BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.Credits_x2));
			sm.SetTemporaryBoostData(BoostManager.TemporaryBoostType.MGDamage_x2, BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.MGDamage_x2));
			sm.SetTemporaryBoostData(BoostManager.TemporaryBoostType.HyperDrive,  BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.HyperDrive));
			
			sm.Simulate(idleTime);
			
			
			// Simulated credits and dark matter receive their permanent drop boosts here, after
			// the simulation has run.
			idleMoney = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(sm.CollectedCredits, BoostQueryType.CreditsDrop);
			idleCollectedDarkMatter = BoostHelper.CalculateBoostedValueWithoutTemporaryBoosts(sm.CollectedDarkMatter, BoostQueryType.DarkMatter);
			newSector = sm.CurrentSector;
			enemiesLeft = sm.EnemiesLeft;
			bossWins = sm.BossFights;
			enemiesKilled = sm.EnemiesKilled;
			bossesKilled = sm.BossesKilled;
			// The hyper drive boost is marked for removal when the simulation reports no time left
			// on it.
			discardHyperDrive = sm.GetTempBoostTime(BoostManager.TemporaryBoostType.HyperDrive) <= 0;
			
			
			
			int currentSector = GameProgressManager.Instance.CurrentSector;
			// Clamped at 0. A simulation that ends at sector 12 from sector 10 shows 2, and one
			// ending below 10 shows 0.
			travelledSectors = Mathf.Max(0, newSector - currentSector);
		}
		
		void Start()
		{
			// Sectors and boss wins are shown at once. Credits and time start at zero and count up
			// in Update after the intro.
			SectorsLabel.SetText(GameUtil.DoubleToFormatedString(travelledSectors, false));
			if (BossLabel)
			{
				BossLabel.SetText(GameUtil.DoubleToFormatedString(bossWins.Count, false));
			}
			CreditsLabel.SetText(GameUtil.DoubleToFormatedString(0, false));
			
			if (OfflineTimeLabel)
			{
				OfflineTimeLabel.SetText(GameUtil.DoubleToFormatedTimeString(0));
			}
			if (TimeProgressBar)
				TimeProgressBar.SetProgress(0);
			if (MaxTimeLabel != null)
			{
				double maxTime = BoostHelper.CalculateBoostedValue(28800d, BoostQueryType.OfflineProgressionTime);
				MaxTimeLabel.SetText(GameUtil.DoubleToFormatedTimeString(maxTime));
			}

			TakeButton.onClick.AddListener(onTakeButton);
			
			animationComp.Play(StartClip.name);
			state = State.FadeIn;
			CanvasFader.Instance.FadeToTransparent(0.5f, null);
			
			// The back key also takes the reward. It is unregistered in OnDestroy.
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

			if(adUI)
			{
				// Subscribing and OnReset pair with beforeDestroy, which unsubscribes and calls
				// OnRelease before the scene is left.
				adUI.AdWatched += onAdWatched;
				adUI.OnReset();
			}
		}

		private void onAdWatched()
		{
			// Unsubscribes so a repeated event cannot restart the easing. adWatched later makes
			// the transaction pay three times idleMoney.
			adUI.AdWatched -= onAdWatched;
			adWatched = true;
			// This easing runs after progressEasing in Update, so if both are active in one frame,
			// its value is the one left on the credits label.
			creditsDoublerEasing = new DoubleEasing(idleMoney, idleMoney * 3, 1, SplineEasing.QuadOut);
		}
		
		void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void beforeDestroy()
		{
			if(adUI)
			{
				adUI.AdWatched -= onAdWatched;
				adUI.OnRelease();
			}
		}
		
		private void onBackButton()
		{
			onTakeButton();
		}

		private void onTakeButton()
		{
			if (taken == false)
			{
				taken = true;
				
				OfflineProgressionTransaction_v2 tr = new OfflineProgressionTransaction_v2();
				// tr gathers every reward and is applied only once, at the end, after the pending
				// idle reward is cleared.
				tr.SetIdleTime(idleTime, DateTime.UtcNow);
				
				TrackingUtility.TrackAdvertismentPopup("idleDoubler", !adWatched, true, adWatched, false);

				if (adWatched) {
					tr.SetCredits(idleMoney * 3, true);
				} else {
					tr.SetCredits(idleMoney, false);
				}

				// Counts enemies killed in the final sector as its enemy count minus those left,
				// e.g. 20 − 5 = 15. This is passed alongside the simulation's totals.
				int killedEnemies = SectorBalancing.Instance.GetEnemyCountForSector(newSector) - enemiesLeft;
				tr.SetDarkMatter(idleCollectedDarkMatter, enemiesKilled, bossesKilled, newSector, killedEnemies);

				if (isTimeWarp) {
					Debug.Log ("####set timewarp");
					tr.SetTimeWarpItem(timewarpItem);
				}
					
				if (discardHyperDrive)
				{
					tr.SetDiscardHyperDrive(true);
				}
				
				// Each boss win gets one offline loot draw. Drawn scrap and parts are written to
				// tr and also, for display, into a PremiumRewardScreen config.
				ShipPartBoosterSimulator bs = new ShipPartBoosterSimulator();
				for (int i = 0; i < bossWins.Count; i++)
				{
					bs.DrawOfflineProgression(bossWins[i]);
				}

				List<KeyValuePair<string, int>> drawnShipParts = bs.DrawnShipParts;
				double idleScrap = bs.Scrap;
				
				//Special Handling for FX rewards
				if(idleScrap > 0 || drawnShipParts.Count > 0)
				{
					PremiumRewardScreen.Config c = new PremiumRewardScreen.Config();
					c.Intro = PremiumRewardScreen.IntroType.IdleLoot;

					if(idleScrap > 0)
					{
						tr.SetScrap((int)idleScrap);
						// The transaction gets scrap truncated to int, while the display config
						// gets the full double.
						c.SetScrap(idleScrap, () => { WalletManager.Instance.NotifyInventoryChanged();});
					}

					foreach (KeyValuePair<string, int> i in drawnShipParts )
					{
						tr.AddFragments(i.Key, i.Value);
						ShipPartConfig sc = ShipPartManager.Instance.GetById(i.Key);

						c.SetShipPart(sc, i.Value, () => {ShipManager.Instance.NotifyShipFragmentsChanged();});

					}


					// Set only when scrap or ship parts were drawn.
					InterSceneContext.Instance.Set("IDLE_REWARD_FX_CONFIG", c);
				}
					
				
				
				//clear pending stuff
				GameContext.Instance.ClearPendingIdleReward();
				
				//apply
				TransactionDBManager.Instance.ApplyTransaction(tr);
				
				//reset timewarp item
				isTimeWarp = false;
				// Clears the time-warp request so a later Awake does not find it and measures real
				// time again.
				InterSceneContext.Instance.Clear( "USE_TIMEWARP" );

				//close
				animationComp.Play(EndClip.name);
				// Update waits for EndClip to stop before fading out.
				state = State.FadeOut;
				
			}
		}

		void Update()
		{
			if (progressEasing != null)
			{
				progressEasing.Increase(Time.deltaTime);
				if (TimeProgressBar)
				{
					// The bar fills to idleTimePercentage, not to full, e.g. 0.5 × the eased
					// value.
					TimeProgressBar.SetProgress((float)idleTimePercentage * (float)progressEasing.Current);
				}
				CreditsLabel.SetText(GameUtil.DoubleToFormatedString(idleMoney * progressEasing.Current, false));
				if (OfflineTimeLabel)
				{
					OfflineTimeLabel.SetText(GameUtil.DoubleToFormatedTimeString(offlineTime * progressEasing.Current));
				}
				if (progressEasing.EndReached)
				{
					// Dropping the easing leaves the labels at their final values.
					progressEasing = null;
				}
			}
			if (creditsDoublerEasing != null)
			{
				creditsDoublerEasing.Increase(Time.deltaTime);
				CreditsLabel.SetText(GameUtil.DoubleToFormatedString(creditsDoublerEasing.Current, false));
				if (creditsDoublerEasing.EndReached)
				{
					creditsDoublerEasing = null;
				}
			}
			if (state == State.FadeIn)
			{
				if (!animationComp.isPlaying)
				{
					state = State.WaitForUser;
					// The count-up starts only once the intro clip has stopped. Its duration
					// argument of 1 is advanced by Time.deltaTime.
					progressEasing = new DoubleEasing(0, 1, 1, SplineEasing.QuadOut);
				}
			}

			if (state == State.FadeOut)
			{
				if (animationComp.isPlaying == false)
				{
					// Releases the ad UI before the fade. Setting state Ended stops this branch
					// from running again while the fade plays.
					beforeDestroy();
					CanvasFader.Instance.FadeToBlack(0.5f, () =>
					{
						Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
					});
					state = State.Ended;
				}
			}
			
		}
	}
}
