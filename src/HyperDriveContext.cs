/*
 * Runs hyper drive mode as a scene singleton. Each frame, Update polls the remaining HyperDrive
 * boost time from BoostManager and starts or stops the mode when that time crosses zero. Starting
 * adds temporary weapon-damage and credit-drop multipliers, speeds the level background up
 * fivefold and fades in speed lines. Stopping undoes each of these, and both raise Changed.
 * UpdateContext turns elapsed time into simulated kills from the ship's DPS against the sector's
 * enemy health, then applies a kill transaction and spawns an explosion and credit particles.
 */
using System;
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	public class HyperDriveContext : MonoBehaviour
	{
		public event Action Changed;

		/// <summary>
		/// Only one instance stays registered, because Awake destroys the GameObject of any later
		/// duplicate.
		/// </summary>
		private static HyperDriveContext _instance;
		public Prefetchable CreditParticles;
		public List<Prefetchable> Explosions = new List<Prefetchable>();

		private bool isActive;
		private float elapsedTime;
		/// <summary>
		/// Fractional kill progress carried between ticks; whole kills are paid out and subtracted.
		/// </summary>
		private double killedEnemies;

		private CachedCamera cachedCamera = new CachedCamera();

		public static HyperDriveContext Instance
		{
			get { return _instance; }
		}

		private void Awake()
		{
			if (_instance != null && _instance.GetInstanceID() != GetInstanceID())
			{
				Destroy(gameObject);
				return;
			}
			_instance = this;
		}

		private void OnDestroy()
		{
			// Clears the static reference only when this object is the registered one, so
			// destroying a duplicate leaves it in place.
			if (_instance != null && _instance.GetInstanceID() == GetInstanceID())
			{
				_instance = null;
			}
		}

		public bool Active
		{
			get { return isActive; }
		}

		public float SecondsLeft
		{
			get { return (float) BoostManager.Instance.GetRemainingTime(BoostManager.TemporaryBoostType.HyperDrive); }
		}

		public void StartHyperDrive()
		{
			if (!isActive)
			{
				isActive = true;

				// Boosting 1.0 makes the damage multiplier reflect every HyperDriveDamage boost
				// currently held.
				double boostDamage = BoostHelper.CalculateBoostedValue(1.0, BoostQueryType.HyperDriveDamage);
				BoostManager.Instance.AddTemporaryMultiplicatorBoost(BoostType.WeaponDamageInc, boostDamage);
				BoostManager.Instance.AddTemporaryMultiplicatorBoost(BoostType.CreditsDropInc, 1.0);

				LevelBackgroundManager.Instance.SetSpeedFactor(5.0f);

				Hyperspeed.SpeedlinesInstance.FadeIn();

				if (Changed != null)
				{
					Changed();
				}
			}
		}

		public void StopHyperDrive()
		{
			if (isActive)
			{
				isActive = false;
				BoostManager.Instance.ClearTemporaryMultiplicatorBoost(BoostType.WeaponDamageInc);
				// Removes by the same 1.0 added in StartHyperDrive, while the damage boost is
				// cleared outright.
				BoostManager.Instance.RemoveTemporaryMultiplicatorBoost(BoostType.CreditsDropInc, 1.0);

				LevelBackgroundManager.Instance.SetSpeedFactor(1.0f);

				Hyperspeed.SpeedlinesInstance.FadeOut();

				if (Changed != null)
				{
					Changed();
				}
			}
		}

		public void UpdateContext(float _dt)
		{
			bool eventLevelIsActive = EventLevelContext.Instance != null;
			elapsedTime += _dt;
			// Handles at most one 0.1 s tick per call and keeps the remainder in elapsedTime.
			if (elapsedTime > 0.1f && !eventLevelIsActive)
			{
				int currentSector = GameProgressManager.Instance.CurrentSector;

				double dmgFactor = 0.1 * ShipManager.Instance.CurrentDPS;
				double enemyHp = SectorBalancing.Instance.GetEnemyHealth(currentSector);
				// Per tick, kills = 0.1 × DPS ÷ enemy health, capped at 2; DPS 500 against health
				// 200 adds 0.25, so a kill lands every fourth tick.
				killedEnemies += Math.Min(2, dmgFactor / enemyHp);

				if (killedEnemies >= 1)
				{
					// For example, 1.75 gives 1 kill and leaves 0.75 for later ticks.
					int enemiesKilled = (int) Math.Truncate(killedEnemies);
					killedEnemies -= enemiesKilled;

					// reduce to max enemies in current sector
					enemiesKilled = Math.Min(enemiesKilled, GameProgressManager.Instance.LeftEnemiesInSector);

					double credits = enemiesKilled * SectorBalancing.Instance.GetEnemyCredits(currentSector);

					double boostedCredits = BoostHelper.CalculateBoostedValue(credits, BoostQueryType.CreditsDropLevel);
					KillLevelEnemyTransaction scoreTransaction = new KillLevelEnemyTransaction(enemiesKilled, boostedCredits, KillLevelEnemyTransaction.Context.HyperDrive, true);
					scoreTransaction.SetTimeElapsed(BrabeMexGameDBService.Instance.SwapTimePassed());
					TransactionDBManager.Instance.ApplyTransaction(scoreTransaction);

					// Explosions must not be empty; the integer Range excludes Count, so the index
					// stays in bounds.
					Prefetchable explosion = Explosions[UnityEngine.Random.Range(0, Explosions.Count)];

					float posX = UnityEngine.Random.Range(-25f, 25f);
					float posZ = UnityEngine.Random.Range(10f, 50f);

					PooledObjectManager.Instance.GetObject(explosion, new Vector3(posX, 0f, posZ), Quaternion.identity);

					if (HudParticleManager.Instance != null && CreditParticles != null)
					{
						Vector3 screenPos = cachedCamera.Main.WorldToScreenPoint(new Vector3(posX, 0.0f, posZ));
						// The integer Range excludes its maximum, so 3 or 4 particles spawn.
						HudParticleManager.Instance.SpawnParticles(CreditParticles, screenPos, UnityEngine.Random.Range(3, 5), HudPositionHelper.Type.ShipUI);
					}
				}

				elapsedTime -= 0.1f;
			}
		}

		private void Update()
		{
			float hyperDriveSecondsRemaining = SecondsLeft;
			// The isActive checks make start and stop fire only on the transition, not on every
			// frame.
			if (!isActive && hyperDriveSecondsRemaining > 0.0f)
			{
				StartHyperDrive();
			}
			else if (isActive && hyperDriveSecondsRemaining <= 0.0f)
			{
				StopHyperDrive();
				if(MainMenu.Instance != null)
				{
					MainMenu.Instance.SetAutoUpgradeBadge(false);
				}
			}
		}
	}
}
