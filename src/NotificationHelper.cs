/*
 * Builds the local notifications for the time the player is away and hands them to
 * NotificationUtil in order of due time. Nothing is scheduled when notifications are not allowed
 * or when the highest sector is below the offline-progression unlock sector. Otherwise an
 * OfflineSimulator, seeded with the current sector, boosted ship values and temporary boosts,
 * yields the time to the next progress, and that time drives the boss series. Energy, research,
 * event and reward notifications are added alongside, each as a whole-second delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using aldetor.eventbus;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using aldetor.config;
using aldetor.transaction.db;

namespace aldetor {
	public class NotificationHelper {
		public class NotificationInfo {
			public int seconds;
			public string Header;
			public string Text;
		}

		public static void ScheduleLocalNotifications() {
			if (!NotificationUtil.NotificationAllowed) {
				return;
			}

			List<NotificationInfo> notificationInfos = new List<NotificationInfo> ();
			// Local time, used only to turn event notification times into delays.
			DateTime now = DateTime.Now;

			// only create notifications once offline progression is unlocked
			if (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.OfflineProgression.UnlockSector) {
				OfflineProgressionConfig config = GlobalConfig.Instance.OfflineProgression;

				// setup offline simulator
				OfflineSimulator offlineSimulator = new OfflineSimulator();

				// init sector
				offlineSimulator.SetSectorData (GameProgressManager.Instance.CurrentSector, GameProgressManager.Instance.HighestSector, GameProgressManager.Instance.LeftEnemiesInSector);
				offlineSimulator.FightNewBosses = false;

				// init ship
				double machineGunDamage = ShipManager.Instance.GetShipPropertyValue (ShipPropertyType.MachineGun);
				// The simulator receives the machine gun and hull values after BoostHelper applies
				// the matching boost query to each.
				double machingGunDamageRaw = BoostHelper.CalculateBoostedValue (machineGunDamage, BoostQueryType.MachineGunDamage, null);
				double ShipHealth = ShipManager.Instance.GetShipPropertyValue (ShipPropertyType.Hull);
				double shipHealthBoost = BoostHelper.CalculateBoostedValue (ShipHealth, BoostQueryType.Hull, null);
				offlineSimulator.SetShipData (machingGunDamageRaw, shipHealthBoost);

				// init boosts
				offlineSimulator.SetTemporaryBoostData (BoostManager.TemporaryBoostType.Credits_x2, BoostManager.Instance.GetRemainingTime (BoostManager.TemporaryBoostType.Credits_x2));
				offlineSimulator.SetTemporaryBoostData (BoostManager.TemporaryBoostType.MGDamage_x2, BoostManager.Instance.GetRemainingTime (BoostManager.TemporaryBoostType.MGDamage_x2));
				// TimeLeft and LastBossFailed are read only after this call, so it must follow all
				// the Set calls.
				offlineSimulator.CalculateMaxProgress ();

				var timeToNextProgress = TimeSpan.FromSeconds (offlineSimulator.TimeLeft);
				// Clamps the delay to at least NotificationMinMinutes. For example, a TimeLeft of
				// 120 seconds with a minimum of 30 becomes 30 minutes, so the boss series does not
				// fire almost at once.
				if (timeToNextProgress.TotalMinutes < config.NotificationMinMinutes) {
					timeToNextProgress = TimeSpan.FromMinutes (config.NotificationMinMinutes);
				}
				// Every boss and reward notification uses this header.
				LocalizableTextProperty headerText = config.BossNotificationHeader;

				if (TransactionDBManager.Instance.Inventory.energy.IsGenerating (InventoryEnergy.EnergyTypes.EventEnergy, DateTime.UtcNow)) {
					var promiseDate = TransactionDBManager.Instance.Inventory.energy.TillItsFull (InventoryEnergy.EnergyTypes.EventEnergy, DateTime.UtcNow);
					long ticks = promiseDate.Ticks;
					var componentPromiseDate = TimeSpan.FromTicks (ticks);

					// Schedules only when more than 10 seconds remain until the energy is full;
					// the int cast truncates the fraction of a second.
					if (componentPromiseDate.TotalSeconds > 10) {
						notificationInfos.Add (new NotificationInfo () {
							Header = "Energy recharged!",
							Text = "Your energy is completely recharged. Head into special event battle!",
							seconds = (int)componentPromiseDate.TotalSeconds
						});
					}
				}

				if (TransactionDBManager.Instance.Inventory.energy.IsGenerating (InventoryEnergy.EnergyTypes.DailyEnergy, DateTime.UtcNow)) {
					var promiseDate = TransactionDBManager.Instance.Inventory.energy.TillItsFull (InventoryEnergy.EnergyTypes.DailyEnergy, DateTime.UtcNow);
					long ticks = promiseDate.Ticks;
					var componentPromiseDate = TimeSpan.FromTicks (ticks);

					// Same rule for daily energy, with its own fixed English texts.
					if (componentPromiseDate.TotalSeconds > 10) {
						notificationInfos.Add (new NotificationInfo () {
							Header = "Elite Ticket fun!",
							Text = "We have enough tickets. Time to fight some bosses.",
							seconds = (int)componentPromiseDate.TotalSeconds
						});
					}
				}

				TimeSpan timeTillResearch = TechtreeManager.Instance.TimeToNextResearch (TransactionDBManager.Instance.Statistics, DateTime.UtcNow);
				// Research more than 10 days away gets no notification. A delay under 20 minutes
				// gets 20 minutes added rather than replaced, so 5 minutes becomes 25.
				if (timeTillResearch.TotalDays <= 10) {
					if (timeTillResearch.TotalMinutes < 20) {
						timeTillResearch = timeTillResearch.Add(TimeSpan.FromMinutes(20));
					}
					notificationInfos.Add (new NotificationInfo () {
						Header = "Research completed.",
						Text = "Let's claim the Bonus!",
						seconds = (int)timeTillResearch.TotalSeconds
					});		
				}

				// Both branches schedule five notifications with the same timing. The first comes
				// at timeToNextProgress, and the others come that long plus BossNotificationDelay2
				// to 5 in hours; for example, 30 minutes plus a delay of 4 gives 16200 seconds.
				// Only the texts differ: the Fight texts follow a failed boss and the New texts
				// are used otherwise.
				if (offlineSimulator.LastBossFailed) {
					// boss fight with notification values from configs
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationFight1.LocalizedText,
						seconds = (int)timeToNextProgress.TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationFight2.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay2)).TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationFight3.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay3)).TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationFight4.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay4)).TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationFight5.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay5)).TotalSeconds
					});
				} else {
					// new sector with notification values from configs
					notificationInfos.Add(new NotificationInfo() {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationNew1.LocalizedText,
						seconds = (int)timeToNextProgress.TotalSeconds
					});

					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationNew2.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay2)).TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationNew3.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay3)).TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationNew4.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay4)).TotalSeconds
					});
					notificationInfos.Add (new NotificationInfo () {
						Header = headerText.LocalizedText,
						Text = config.BossNotificationNew5.LocalizedText,
						seconds = (int)timeToNextProgress.Add (TimeSpan.FromHours (config.BossNotificationDelay5)).TotalSeconds
					});
				}

				// add event notifications
				ReadOnlyCollection<EventConfig> eventConfigs = EventConfigManager.Instance.EventConfigs;
				// Each future time in every event's notification list becomes its own
				// notification. Times at or before now are dropped, and the title and text come
				// from the event's notification config as given.
				for (int i = 0; i < eventConfigs.Count; ++i) {
					EventConfig eventConfig = eventConfigs [i];
					if (eventConfig.HasNotification) {
						List<DateTime> notificationTimes = eventConfig.NotificationTimes;
						for (int j = 0; j < notificationTimes.Count; ++j) {
							DateTime notificationTime = notificationTimes [j];
							double seconds = notificationTime.Subtract (now).TotalSeconds;
							if (seconds > 0) {
								LocalNotificationConfig notConfig = eventConfig.NotificationConfig;
								notificationInfos.Add (new NotificationInfo () {Header = notConfig.Title, Text = notConfig.Text, seconds = (int)seconds});
							}
						}
					}
				}

				// add reward notifications
				notificationInfos.Add(new NotificationInfo() {
					Header = headerText.LocalizedText,
					Text = config.RewardNotification1.LocalizedText,
					seconds = (int)TimeSpan.FromHours(config.RewardNotificationDelay1).TotalSeconds
				});
				// Reward notifications are timed from now only, in RewardNotificationDelay hours,
				// whatever the simulated progress; a delay of 24 gives 86400 seconds.
				notificationInfos.Add(new NotificationInfo() {
					Header = headerText.LocalizedText,
					Text = config.RewardNotification2.LocalizedText,
					seconds = (int)TimeSpan.FromHours(config.RewardNotificationDelay2).TotalSeconds
				});
				notificationInfos.Add(new NotificationInfo() {
					Header = headerText.LocalizedText,
					Text = config.RewardNotification3.LocalizedText,
					seconds = (int)TimeSpan.FromHours(config.RewardNotificationDelay3).TotalSeconds
				});
				notificationInfos.Add(new NotificationInfo() {
					Header = headerText.LocalizedText,
					Text = config.RewardNotification4.LocalizedText,
					seconds = (int)TimeSpan.FromHours(config.RewardNotificationDelay4).TotalSeconds
				});
				notificationInfos.Add(new NotificationInfo() {
					Header = headerText.LocalizedText,
					Text = config.RewardNotification5.LocalizedText,
					seconds = (int)TimeSpan.FromHours(config.RewardNotificationDelay5).TotalSeconds
				});
			}

			// setup local notifications:
			notificationInfos.Sort(delegate(NotificationInfo _info1, NotificationInfo _info2) {
				return _info1.seconds.CompareTo(_info2.seconds);
			});
			// The list is sorted ascending above, so the index passed as the id runs from the
			// soonest notification upward. Regex.Unescape turns escape sequences such as \n in the
			// texts into real characters.
			for (int i = 0; i < notificationInfos.Count; ++i) {
				NotificationInfo info = notificationInfos[i];
				NotificationUtil.ScheduleNotification (info.seconds, i, Regex.Unescape (info.Header), Regex.Unescape (info.Text));
			}
			
		}
	}
}
