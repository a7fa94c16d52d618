/*
 * Runs an enemy's life in the pooled game. Reset registers it with EnemyManager, subscribes to its
 * Destructible's Died and DamageReceived events, drops any shield and, for bosses, joins
 * BossContext. On death, onEnemyDied awards boosted credits through a transaction, spawns a random
 * explosion and returns the object to the pool, while onObjectReleased undoes the registrations.
 * Update estimates a smoothed velocity and keeps a random animation clip playing. ActivateShield
 * links an EnemyShield to the Destructible, and the shield is taken down when its capacity runs
 * out.
 */
using aldetor.debug;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using aldetor.ui;

namespace aldetor {
	[RequireComponent(typeof(Destructible), typeof(Prefetchable))]
	[DisallowMultipleComponent]
	public class Enemy : MonoBehaviour, IPoolingAware, ISanityCheck, IPrefetchRequired {

		public List<Prefetchable> AdditionalExplosions = new List<Prefetchable>();

		public Animation RandomAnimation;
		public Prefetchable Explosion;
		public bool IsBoss;

		/// <summary>
		/// Per-prefab multipliers: HealthFactor scales base health, CreditsFactor scales the kill
		/// reward and DamageFactor scales damage passed to weapons.
		/// </summary>
		public double HealthFactor = 1;
		public double CreditsFactor = 1;
		public double DamageFactor = 1;

		List<Prefetchable> explosions = new List<Prefetchable>();

		Destructible destructibleComp;

		bool lastPositionValid;
		Vector3 lastPosition;

		Vector3 speed;

		WeaponAggregator weapons;

		FadeableEnemy fadeableEnemy;

		public EnemyShield EnemyShield;

		bool isEliteBoss;

		bool isPlayerTargetable = true;
		public bool IsPlayerTargetable {
			get {
				return isPlayerTargetable;
			}
		}

		public void SetPlayerTargetable(bool _isTargetable) {
			if (_isTargetable) {
				isPlayerTargetable = true;
			} else {
				isPlayerTargetable = false;
			}
		}

		public Destructible Destructible {
			get {
				return destructibleComp;
			}
		}

		public Vector3 Position {
			get {
				return destructibleComp.ColliderPosition;
			}
		}

		public Collider EnemyCollider {
			get {
				return destructibleComp.Collider;
			}
		}

		public Vector3 Speed {
			get {
				return speed;
			}
		}

		public bool IsSelectable {
			get {
				return destructibleComp.IsTargetable;
			}
		}

		public bool IsEliteBoss {
			get {
				return isEliteBoss;
			}
		}

		public void SetEliteBoss(bool _val) {
			isEliteBoss = _val;
		}

		/// <summary>
		/// A FadeableEnemy is added when absent, so FadeOut normally has one. The explosion list
		/// holds the main Explosion followed by the non-null AdditionalExplosions.
		/// </summary>
		void Awake() {

			fadeableEnemy = GetComponent<FadeableEnemy>();
			if (fadeableEnemy == null) {
				fadeableEnemy = gameObject.AddComponent<FadeableEnemy>();
			}

			destructibleComp = GetComponent<Destructible>();
			weapons = GetComponent<WeaponAggregator>();
			if (this.Explosion != null) {
				explosions.Add(this.Explosion);
			}
			if (AdditionalExplosions.Count > 0) {
				for (int i = 0; i < AdditionalExplosions.Count; i++) {
					if (AdditionalExplosions[i] != null) {
						explosions.Add(AdditionalExplosions[i]);
					}
				}
			}
		}

		/// <summary>
		/// Bosses publish their remaining health fraction on the event bus after every hit.
		/// </summary>
		void onDamageReceived() {
			if (IsBoss) {
				aldetor.eventbus.BossHealthChangedEvent evt = new aldetor.eventbus.BossHealthChangedEvent();
				evt.Health = destructibleComp.HealthPercentage;
				EventBus.Instance.Send<aldetor.eventbus.BossHealthChangedEvent>(evt);
			}
		}

		/// <summary>
		/// Call after SetBaseHealth, since AddShield sizes the shield from the current max health.
		/// The handler subscribed here removes itself when the shield runs dry.
		/// </summary>
		public void ActivateShield() {
			if (this.EnemyShield != null) {
				this.EnemyShield.gameObject.SetActive(true);
				this.Destructible.AddShield(this.EnemyShield);
				this.EnemyShield.CapycityEnded += onEnemyShieldCapacityUsed;
			}
		}

		void onEnemyShieldCapacityUsed() {
			this.EnemyShield.CapycityEnded -= onEnemyShieldCapacityUsed;
			DeactivateShield();
		}

		public void DeactivateShield() {
			if (this.EnemyShield != null) {
				this.EnemyShield.gameObject.SetActive(false);
			}
			this.Destructible.RemoveShield();
		}

		/// <summary>
		/// E.g. base 1000 with HealthFactor 1.5 gives max health 1500.
		/// </summary>
		public void SetBaseHealth(double _baseHealth) {
			destructibleComp.SetMaxHealth(_baseHealth * HealthFactor);
		}

		/// <summary>
		/// The enemy leaves EnemyManager at once; the callback and the pool release run only after
		/// the fade. _callback must be non-null.
		/// </summary>
		public void FadeOut(Action _callback) {
			if (fadeableEnemy != null) {
				fadeableEnemy.FadeOut(()=> {
					_callback.Invoke();
					PooledObjectManager.Instance.ReleaseObject(this.gameObject);
				});
			} else {
				_callback.Invoke();
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			}
			EnemyManager.Instance.RemoveEnemy(this);

		}

		void onEnemyDied(Destructible _destructible) {
			int sectorIdx = GameProgressManager.Instance.CurrentSector;

			// Reward is sector enemy credits times CreditsFactor, then raised by the
			// CreditsDropLevel boost; the same boosted value is shown and applied.
			double rewardCredits = balancing.SectorBalancing.Instance.GetEnemyCredits(sectorIdx) * CreditsFactor;
			double boostedCredits = BoostHelper.CalculateBoostedValue(rewardCredits, BoostQueryType.CreditsDropLevel);

			InGameUIController.Instance.AddCreditText(transform.position, boostedCredits);

			aldetor.transaction.KillLevelEnemyTransaction tx = new aldetor.transaction.KillLevelEnemyTransaction(boostedCredits, true);
			tx.SetTimeElapsed(transaction.BrabeMexGameDBService.Instance.SwapTimePassed());

			transaction.TransactionDBManager.Instance.ApplyTransaction(tx);
			// Also removed in onObjectReleased; removing a delegate that is no longer subscribed
			// does nothing.
			_destructible.Died -= onEnemyDied;

			if (explosions.Count > 0) {
				// The int overload of Range excludes the upper bound, so the index is always
				// valid.
				int slotSelection = UnityEngine.Random.Range(0, explosions.Count);
				Prefetchable prefetchable = explosions[slotSelection];
				PooledObjectManager.Instance.GetObject(prefetchable, Position, transform.rotation);
			}
			PooledObjectManager.Instance.ReleaseObject(gameObject);
		}

		void Update() {
			// Speed is computed only while selectable and after one recorded position, so the
			// first frame after Reset just stores a position. Lerp at 0.5 moves halfway each
			// frame: from 0 toward 10 gives 5, then 7.5.
			if (lastPositionValid && IsSelectable) {
				Vector3 diffPos = transform.position - lastPosition;
				Vector3 entitySpeed = diffPos / Time.deltaTime;
				speed = Vector3.Lerp(speed, entitySpeed, 0.5f);
			}

			lastPosition = transform.position;
			lastPositionValid = true;

			// Once a clip stops playing, a random clip from the component starts.
			if (RandomAnimation != null && !RandomAnimation.isPlaying) {
				List<string> animations = new List<string>();
				foreach (AnimationState anim in RandomAnimation) {
					animations.Add(anim.name);
				}

				if (animations.Count > 0) {
					int randAnim = Random.Range(0, animations.Count);
					RandomAnimation.Play(animations[randAnim]);
				}
			}
		}

		void OnDisable() {
		}

		/// <summary>
		/// Undoes what Reset registered, so a reused object does not collect duplicate handlers.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject) {

			if (IsBoss) {
				BossContext.Instance.RemoveEnemy(this);
			}

			destructibleComp.Died -= onEnemyDied;
			destructibleComp.DamageReceived -= onDamageReceived;
			EnemyManager.Instance.RemoveEnemy(this);
		}

		public void Reset() {
			isPlayerTargetable = true;
			lastPositionValid = false;
			speed = Vector3.zero;
			EnemyManager.Instance.AddEnemy(this);
			destructibleComp.Died += onEnemyDied;
			destructibleComp.DamageReceived += onDamageReceived;
			// Removes any shield left from a previous use.
			DeactivateShield();

			if (IsBoss) {
				BossContext.Instance.AddEnemy(this);
				// Sends an initial health event so boss displays start from the current value.
				onDamageReceived();
			}

			if (RandomAnimation != null) {
				RandomAnimation.Stop();
			}
        }

		public void DistributeDamage(double _damage, HashSet<string> _weapons) {
			// Unity's bool conversion skips a missing or destroyed aggregator; damage is scaled by
			// DamageFactor first.
			if (weapons) {
				weapons.DistributeDamage(_damage*DamageFactor, _weapons);
			}
		}

		public void DistributeDPS(double _dps, HashSet<string> _weapons) {
			if (weapons) {
				weapons.DistributeDPS(_dps * DamageFactor, _weapons);
			}
		}

		/// <summary>
		/// Every rule is checked and logged separately: "Enemy" layer, a Destructible, and a
		/// kinematic Rigidbody without gravity.
		/// </summary>
		public bool DoSanityCheck() {
			var result = true;

			if (gameObject.layer != LayerMask.NameToLayer("Enemy")) {
				Debug.LogWarning("Enemy Component should have Layer 'Enemy'.", gameObject);
				result = false;
			}

			if (!gameObject.GetComponent<Destructible>()) {
				Debug.LogWarning("Enemy should have a Destructible Component.", gameObject);
				result = false;
			}

			var rigidbody = gameObject.GetComponent<Rigidbody>();
			if (!rigidbody) {
				Debug.LogWarning("Enemy should have a Rigidbody attached!", gameObject);
				result = false;
			}
			else {
				if (!rigidbody.isKinematic) {
					Debug.LogWarning("RigidBody should be Kinematic!", gameObject);
					result = false;
				}
				if (rigidbody.useGravity) {
					Debug.LogWarning("RigidBody should not use Gravity!", gameObject);
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Lists only the main Explosion prefab, with one instance to prefetch.
		/// </summary>
		public PrefetchInfo[] RequiredPrefetchables {
			get {
				return new PrefetchInfo[] {

					new PrefetchInfo {
						Prefab = this.Explosion,
						Count = 1,
					},
				};
			}
		}
	}
}
