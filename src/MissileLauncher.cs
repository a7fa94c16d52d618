/*
 * Fires pooled homing missiles along short spline paths, either on direct Shoot calls or from
 * three timed modes run in Update: a missile storm tied to the hyperdrive context, an instant
 * missile storm and a timed auto fire. Shoot picks the nearest enemy when none is given, registers
 * the coming damage on it and hands off to LaunchMissile. LaunchMissile sets damage, crit, speed,
 * path and target on the projectile. Each path passes through one of ControlPoints, used in
 * round-robin order. A per-frame flag plus COOLDOWN cap the combined rate of all modes.
 */
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;
using Random = UnityEngine.Random;

namespace aldetor {
	public class MissileLauncher : MonoBehaviour {

		/// <summary>
		/// Minimum seconds between launches, which caps firing at roughly 20 missiles per second
		/// whichever mode requests them.
		/// </summary>
		public const float COOLDOWN = 0.05f;
		public int ProjectileCount = 1;
		public float ProjectileDelay = 0.1f;
		public Prefetchable Projectile;
		
		public List<Vector3> ControlPoints;
		public List<AudioClip> Sound = new List<AudioClip>();
		
		public List<ParticleSystem> LaunchParticles = new List<ParticleSystem>();
		
		public double BaseCritChance;
		public double BaseCritFactor;
		
		private double overridenCritChance = -1;
		private double overridenCritFactor = -1;
		
		private int lastControlPointIdx;
		private bool hasShotThisFrame;
		private float shootCooldown;
		private double damage = 10;
		private bool autoMode;
		private bool missileStormActive;
		private float missileStormBurstCounter;
		private bool instantMissileStormActive;
		private float instantMissileStormBurstCounter;
		private bool autoFireActive;
		private float autoFireCounter;
		private float autoFireBurstCounter;

		public float AutoFireCounter { get { return autoFireCounter; } }

		public Prefetchable BoostedProjectile;
		private bool boostActive = false;
		
		private float t = 0.2f;
		public bool PlaySound;
		private AudioSource audioSource;
		private DamageContext damageContext;

		private void Awake() {
			// One context is kept and re-rolled per shot; each missile and future-damage entry
			// receives a clone of it.
			damageContext = new DamageContext();
			damageContext.DamageType = WeaponType.Missile;
			damageContext.DamageSource = Destructible.DamageReceiverType.Player;
		}
		//------------------------------------------
		//------------------------------------------
		public void SetDamge(double _damage) {
			damage = _damage;
		}
		
		//------------------------------------------
		//------------------------------------------
		public void SetBoostActive(bool _val) {
			boostActive = _val;
		}
		
		//------------------------------------------
		//------------------------------------------
		private void Update() {
			hasShotThisFrame = false;
			shootCooldown -= TimeManager.DeltaTime;
			
			// The storm flag is recomputed from the hyperdrive context every frame, and no timed
			// mode fires while a cutscene runs.
			missileStormActive = HyperDriveContext.Instance && HyperDriveContext.Instance.Active;
			if(missileStormActive && !TimeManager.CutsceneActive) {
				missileStormBurstCounter -= TimeManager.DeltaTime;
				if (missileStormBurstCounter < 0f) {
					// Adding the interval instead of resetting keeps an average of one shot
					// request per 0.125 s when frames overshoot, though at most one per frame.
					missileStormBurstCounter += 0.125f;
					Shoot();
				}
			}

			if (instantMissileStormActive && !TimeManager.CutsceneActive) {
				instantMissileStormBurstCounter -= TimeManager.DeltaTime;
				if (instantMissileStormBurstCounter < 0f) {
					instantMissileStormBurstCounter += 0.125f;
					Shoot();
				}
			}
			
			if (autoFireActive && !TimeManager.CutsceneActive) {
				autoFireCounter -= TimeManager.DeltaTime;
				autoFireBurstCounter -= TimeManager.DeltaTime;
				
				if (autoFireBurstCounter < 0f) {
					// The interval comes from a boosted count: base 4, boosted, then multiplied
					// again, e.g. a result of 8 gives a shot request every 1/8 = 0.125 s.
					double missileCount = BoostHelper.CalculateBoostedValue(4, BoostQueryType.AutoTapMissileCount);
					missileCount = BoostHelper.CalculateBoostedValue(missileCount, BoostQueryType.MissileMultiplicator);

					autoFireBurstCounter += 1 / (float)missileCount;
					Shoot();
				}
			
				// Auto fire ends once its duration has run down, checked after any shot in that
				// frame.
				if (autoFireCounter < 0) {
					autoFireActive = false;
				}
			}
		}
		
		//------------------------------------------
		//------------------------------------------
		public void StartInstantMissileStorm() {
			instantMissileStormActive = true;
		}
		
		//------------------------------------------
		//------------------------------------------
		public void StopInstantMissileStorm() {
			instantMissileStormActive = false;
		}
		
		//------------------------------------------
		//------------------------------------------
		public void StartAutoFire(float _duration = 10) {
			autoFireActive = true;
			autoFireCounter = _duration;
			// A zero burst counter makes the first auto-fire shot happen on the next Update with a
			// positive step.
			autoFireBurstCounter = 0;
		}
		
		//------------------------------------------
		//------------------------------------------
		public void StopAutoFire() {
			autoFireActive = false;
			autoFireCounter = 0;
		}

		//------------------------------------------
		//------------------------------------------
		public void StartMissileStorm() {
			missileStormActive = true;
		}

		//------------------------------------------
		//------------------------------------------
		public void StopMissileStorm() {
			missileStormActive = false;
		}

		//------------------------------------------
		//------------------------------------------
		public void Shoot(GameObject _target = null) {
			// Rejected calls are dropped, so when several modes fire in the same frame only the
			// first one launches.
			if (hasShotThisFrame || shootCooldown > 0) {
				return;
			}

			hasShotThisFrame = true;
			shootCooldown = COOLDOWN;
			damageContext.UpdateRNG();
			
			if (_target == null) {
				var enemy = EnemyManager.Instance.GetNearestEnemy(transform.position);
				if (enemy != null)
					_target = enemy.gameObject;
			}

			var tObject = _target;
			if (tObject) {
				var tDamagable = tObject.GetComponent<Destructible>();
				// Claims the coming damage on the target before launch; the projectile gives it
				// back if it is released, disarmed or loses the target without hitting.
				tDamagable.AddFutureDamage(damage, damageContext.Clone());

				var enemy = tObject.GetComponent<Enemy>();
				// If the target has no Enemy component, the missile launches untargeted and flies
				// the open path.
				LaunchMissile(enemy);
			} else {
				LaunchMissile(null);
			}
		}
		
		//------------------------------------------
		//------------------------------------------
		private bool LaunchMissile(Enemy _enemy) {
			var projectile = this.Projectile;
			// Either storm or the boost flag swaps in the boosted prefab.
			if (missileStormActive || instantMissileStormActive || boostActive) {
				projectile = BoostedProjectile;
			}
			
			var mInst = PooledObjectManager.Instance.GetObject(projectile, transform.position, Quaternion.identity);
			var mProjectile = mInst.GetComponent<MissileProjectile>();
			// Each missile rolls its own crit, e.g. factor 0.5 gives damage * 1.5 and marks the
			// missile critical.
			var critFactor = getCritFactor();
			mProjectile.SetDamage(damage*critFactor, critFactor > 1);
			mProjectile.SetSpeed(80.0f);
			mProjectile.SetDamageContext(damageContext.Clone());

			var path = new List<Vector3>();
			path.Add(transform.position);
			// Control points are offsets in the launcher's local space, rotated into world space;
			// ControlPoints must hold at least one entry.
			var controlPoint = transform.position + transform.rotation * ControlPoints[lastControlPointIdx];
			path.Add(controlPoint);
				
			if (!_enemy) {
				// Without an enemy the path runs 10 units past the control point, and during a
				// hyperdrive storm it ends at a random local point up to 25 units to either side
				// and 20 to 50 ahead.
				path.Add(transform.position + transform.rotation * (ControlPoints[lastControlPointIdx] + 10 * Vector3.forward));
					
				if (missileStormActive) {
					float offsetX = Random.Range(-25f, 25f);
					float offsetZ = Random.Range(20f, 50f);
					path.Add(transform.position + transform.rotation * new Vector3(offsetX, 0, offsetZ) );
				}
			}

			mProjectile.SetStartPath(path);
			
			if (_enemy) {
				// Passing false blocks retargeting when this target dies.
				mProjectile.SetTarget(_enemy.GetComponentInChildren<Destructible>(), false);
			}

			// Cycles control points, e.g. with three points successive launches use 0, 1, 2, 0.
			lastControlPointIdx++;
			if(lastControlPointIdx >= ControlPoints.Count) {
				lastControlPointIdx = 0;
			}
			
			
			//----------------------------
			if (LaunchParticles.Count > 0) {
				for (int i = 0; i < LaunchParticles.Count; i++) {
					if(LaunchParticles[i] != null)
						LaunchParticles[i].Play();	
				}
			}
			
			return true;
		}

		private double getCritFactor() {
			double chance = BaseCritChance;
			if (overridenCritChance >= 0) {
				chance = overridenCritChance;
			}

			float r = UnityEngine.Random.value;
			if (r <= chance) {
				double factor = BaseCritFactor;
				if (overridenCritFactor >= 0) {
					factor = overridenCritFactor;
				}
				
				return (1 + factor);
			}

			return 1;
		}

		public void SetCritStats(double _chance, double _factor) {
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}

		public double GetDefaultCritChance() {
			return BaseCritChance;
		}

		public double GetDefaultCritFactor() {
			return BaseCritFactor;
		}

		public List<PrefetchInfo> GetPrefetchObjects() {
			// Prefetches only the normal projectile, two per ProjectileCount, e.g. 2 for the
			// default of 1.
			return new List<PrefetchInfo> {new PrefetchInfo {Prefab = Projectile, Count = 2 * ProjectileCount}};
		}
	}
}
