/*
 * Turns game events into achievement unlocks: each handler asks AchievementManager which rank, if
 * any, specific achievement types have reached, and any rank other than None is shown, recorded
 * and announced. Awake publishes the static instance, Start subscribes the handlers to the manager
 * singletons and OnDestroy removes them, so those singletons must exist at both points. Boss wins
 * and chest openings arrive through public methods instead of events. ShowNotify queues the
 * notification screen, writes a transaction on the next frame and, for ranks flagged external,
 * forwards the unlock to Google Play.
 */
using aldetor.ui;
using aldetor.config;
using aldetor.transaction;
using aldetor.gpsm;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace aldetor
{

	public class AchievementContext : MonoBehaviour
	{
        /// <summary>
        /// Raised after the notification is queued, once for every check that returned a rank other
        /// than None, so one game event can raise it several times.
        /// </summary>
        public event Action AchievementUnlocked = null;
		public static AchievementContext Instance { get { return instance; } }
		private static AchievementContext instance = null;

		/// <summary>
		/// The screen queued on the UI effects overlay for every unlock. It is assigned in the
		/// inspector.
		/// </summary>
		public IScreen AchievementNotification;

		private void Awake()
		{
			instance = this;
		}

		private void Start()
		{
			ShipManager.Instance.ShipPropertyUpgraded += onShipUpgrade;
			GameProgressManager.Instance.SectorProgressChanged += onSectorProgressChanged;
			GameProgressManager.Instance.SectorChanged += onSectorChanged;
			WalletManager.Instance.CreditsIncreased += onCreditsIncreased;
			WalletManager.Instance.InventoryChanged += onInventoryChanged;

			AbilityManager.Instance.TechUsed += onTechUsed;

			BoostManager.Instance.BoostsUpdated += onBoostsUpdated;
		}

		private void OnDestroy()
		{
			// Clears the static reference only while it still points at this component, so
			// destroying a second copy leaves the live instance reachable.
			if(instance!= null && instance.GetInstanceID()==GetInstanceID())
			{
				instance = null;
			}
			// Mirrors the subscriptions made in Start. Without this the managers would keep
			// invoking handlers on a destroyed component.
			ShipManager.Instance.ShipPropertyUpgraded -= onShipUpgrade;
			GameProgressManager.Instance.SectorProgressChanged -= onSectorProgressChanged;
			GameProgressManager.Instance.SectorChanged -= onSectorChanged;
			WalletManager.Instance.CreditsIncreased -= onCreditsIncreased;
			WalletManager.Instance.InventoryChanged -= onInventoryChanged;

			AbilityManager.Instance.TechUsed -= onTechUsed;

			BoostManager.Instance.BoostsUpdated -= onBoostsUpdated;
		}

		/// <summary>
		/// The upgraded property is ignored. All four upgrade achievements are re-checked on every
		/// upgrade.
		/// </summary>
		private void onShipUpgrade(ShipPropertyType _shipPropertyType)
		{
			checkAchievement(AchievementType.Upgrade_MG);
			checkAchievement(AchievementType.Upgrade_Missile);
			checkAchievement(AchievementType.Upgrade_Tech);
			checkAchievement(AchievementType.Upgrade_Hull);
		}

		private void onSectorProgressChanged()
		{
			checkAchievement(AchievementType.Enemies_Killed);
		}

		private void onSectorChanged()
		{
			checkAchievement(AchievementType.Reach_Sector);
			checkAchievement(AchievementType.Dimension_Jumps);
		}

		private void onCreditsIncreased(double _d)
		{
			checkAchievement(AchievementType.Collected_Credits);
		}

		private void onInventoryChanged()
		{
			checkAchievement(AchievementType.Collected_Scrap);
		}

		public void OnBossFightWon()
		{
			checkAchievement(AchievementType.Bosses_Killed);
			checkAchievement(AchievementType.Collected_Fragments);
		}

		private void onTechUsed()
		{
			checkAchievement(AchievementType.Used_Bomb);
			checkAchievement(AchievementType.Used_Laser_Beam);
			checkAchievement(AchievementType.Used_Gatling);
			checkAchievement(AchievementType.Used_Deflect);
			checkAchievement(AchievementType.Used_Burst);
			checkAchievement(AchievementType.Used_IonStorm);
			checkAchievement(AchievementType.Used_Drones);

			checkAchievement(AchievementType.Used_Techs);
		}

		private void onBoostsUpdated()
		{
			checkAchievement(AchievementType.Spent_Dark_Matter);
		}

		public void OnChestOpened()
		{
			checkAchievement(AchievementType.Chests_Opened);
		}

		/// <summary>
		/// HasUnlocked reports the rank reached for the type. None means no notification is shown
		/// and no event is raised.
		/// </summary>
		private void checkAchievement(AchievementType _type)
		{
			var rank = AchievementManager.Instance.HasUnlocked(_type);
			if(rank != AchievementRank.None)
			{
				ShowNotify(_type, rank, null);
                // Trigger event that achievement was unlocked.
                if (AchievementUnlocked != null)
                    AchievementUnlocked();
			}
		}

        /// <summary>
        /// Shows the notification screen and marks the achievement in the database as a transaction.
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_rank"></param>
        /// <param name="_callback"></param>
		public void ShowNotify(AchievementType _type, AchievementRank _rank, Action _callback)
		{
			var config = new AchievementUnlockedScreen.Config();
			var achievement = AchievementConfigManager.Instance.GetByType(_type);
			config.achievement = achievement;
			config.rank = _rank;
			// Pops the overlay screen before running the caller's callback, so the overlay is
			// already free when the callback runs.
			config.EndedCallback = delegate()
			{
				ScreenController.UiFxOverlayInstance.PopScreen(null);

				if (_callback != null)
					_callback();
			};
									
			ScreenController.UiFxOverlayInstance.QueueScreen(AchievementNotification, config);

			// Mark as completed in DB.
			TimeManager.Instance.OnNextFrame(delegate ()
			{
				// Runs one frame after the screen is queued. It reads the id and rank from the
				// captured config.
				MarkAchievementTransaction t = new MarkAchievementTransaction(config.achievement.Id, config.rank);
				TransactionDBManager.Instance.ApplyTransaction(t);
			});

			// Only ranks flagged external are sent to Google Play, using the id the config holds
			// for that rank.
			if (achievement.isExternal(_rank))
			{
				string id = achievement.GetGoogleId(_rank);
				GooglePlayPlugin.Instance.UnlockAchievement(id);
			}
		}
	}
}
