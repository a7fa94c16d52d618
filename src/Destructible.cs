/*
 * Tracks an object's health as damage taken against a max health, with an optional shield in front
 * and a separate forecast of damage still on its way. AddDamage runs each hit through
 * receiver-type boosts, the shield and the death check, and raises events for listeners.
 * AddFutureDamage and ReduceFutureDamage keep the forecast that IsTargetable consults. Update
 * expires stale forecasts, flushes accumulated laser damage and heal numbers to the in-game UI
 * every 0.1 s, and applies periodic regeneration. Reset restores a fresh state and picks the
 * receiver type from the layer.
 */
using System;
using aldetor.debug;
using aldetor.ui;
using UnityEngine;
using Random = UnityEngine.Random;

namespace aldetor {
	[DisallowMultipleComponent]
	public class Destructible : MonoBehaviour, IDamageable, IPoolingAware, ISanityCheck {

		public bool Regenerate;
		/// <summary>
		/// Seconds between regeneration ticks; each tick removes RegenerationPercentage of max
		/// health from damage, e.g. 5 s and 0.05 at 200 max health heal 10 every 5 s.
		/// </summary>
		public float RegenerationInervall = 5f;
		public float RegenerationPercentage = 0.05f;
		public Collider DeferredCollider;
		public bool BigHealthBar;

		Collider colliderObj;

		Action<Destructible> objectReleased;
		public event Action<Destructible> ObjectReleased {
			add { objectReleased += value; }
			remove { objectReleased -= value; }
		}

		Action<Destructible> died;
		public event Action<Destructible> Died {
			add { died += value; }
			remove { died -= value; }
		}

		Action<Destructible> beforeLethalDamage;
		public event Action<Destructible> BeforeLethalDamage {
			add { beforeLethalDamage += value; }
			remove { beforeLethalDamage -= value; }
		}

		Action<IShield, bool> shieldStatusChanged;
		public event Action<IShield, bool> ShieldStatusChanged {
			add { shieldStatusChanged += value; }
			remove { shieldStatusChanged -= value; }
		}

		Action damageReceived;
		public event Action DamageReceived {
			add { damageReceived += value; }
			remove { damageReceived -= value; }
		}

		public enum DamageReceiverType {
			Default,
			EliteBoss,
			Player,
		}

		DamageReceiverType damageReceiverType;

		public void SetDamageReceiverType(DamageReceiverType _type) {
			damageReceiverType = _type;
		}

		public Vector3 ColliderPosition {
			get {
				if (DeferredCollider != null) {
					return DeferredCollider.transform.position;
				}
				return transform.position;
			}
		}

		/// <summary>
		/// Precedence: the shield's collider, then DeferredCollider, then the collider found in
		/// Awake.
		/// </summary>
		public Collider Collider {
			get {
				if (shield != null) {
					return shield.GetCollider();
				}
				if (DeferredCollider != null) {
					return DeferredCollider;
				}
				return colliderObj;
			}
		}


		//max Health without regarding max health boosts
		double maxHealth = 200;

		//regeneration percentage per second
		double regenPercentagePerSecond = 0.2f;


		double damage;
		/// <summary>
		/// Damage predicted but not yet applied; it counts toward IsTargetable, ReceivedDamage and
		/// UnclampedHealth, but not toward HealthPercentage or death.
		/// </summary>
		double futureDamage = 0;
		float timeSinceLastFutureDamage;

		bool isInvincible;

		bool alive = true;
		/// <summary>
		/// Laser hits are summed here instead of each showing a number; Update shows the sum every
		/// 0.1 s once it reaches 1, and death shows it at once.
		/// </summary>
		double accumulatedDamage = 0;
		double accumulatedHealth = 0;
		bool containsAccumulatedCrit = false;
		float damageTimer = 0;

		IShield shield;

		public float regenerationTimer;

		void Awake() {
			colliderObj = GetComponent<Collider>();
			Reset();
		}

		/// <summary>
		/// The shield's capacity comes from maxHealth at this moment, so max health must be set
		/// before the shield is added.
		/// </summary>
		public void AddShield(IShield _shield) {
			shield = _shield;
			shield.SetCapacityByHealth(maxHealth);
			if (shieldStatusChanged != null) {
				shieldStatusChanged.Invoke(shield, true);
			}
		}

		public void RemoveShield() {
			if (shield != null) {
				if (shieldStatusChanged != null) {
					shieldStatusChanged.Invoke(shield, false);
				}
				shield = null;
			}
		}

		public void SetMaxHealth(double _maxHealth) {
			maxHealth = _maxHealth;
		}

		public void RestoreHealth(float _val = 1f) {
			//restore all damage
			damage = Math.Max(0, damage - maxHealth * _val);

			damage = 0;
			futureDamage = 0;

		}

		public void SelfDestruct() {
			DamageContext context = new DamageContext();
			context.DamageType = WeaponType.SelfDestruct;
			AddDamage(maxHealth, context, false, false);
		}

		/// <summary>
		/// False once confirmed plus forecast damage reach max health, so objects whose predicted
		/// hits already kill them are not picked again.
		/// </summary>
		public bool IsTargetable {
			get {
				return damage + futureDamage < maxHealth && gameObject.activeInHierarchy;
			}
		}

		public bool IsAlive {
			get {
				return alive;
			}
		}

		/// <summary>
		/// Tests the shield without spending its capacity; the damage is used as given, with no
		/// boost modification.
		/// </summary>
		public bool IsLethalDamage(double _damage) {
			double inflictedShieldDamage = _damage;
			if (shield != null) {
				inflictedShieldDamage = shield.TestUseCapacity(_damage);
			}
			return damage + inflictedShieldDamage >= maxHealth;
		}

		public float HealthPercentage {
			get {
				return 1 - (float) (damage / maxHealth);
			}
		}

		public double UnclampedHealth {
			get {
				return maxHealth - damage - futureDamage;
			}
		}

		public double ReceivedDamage {
			get {
				return damage + futureDamage;
			}
		}

		//only for debugging
		public void SetDamage(double _damage) {
			this.damage = _damage;
		}

		public void AddFutureDamage(double _damage, DamageContext _damageContext) {
			_damage = modifyDamageRegardingBoosts(_damageContext, _damage);
			this.futureDamage += _damage;
			// Restarts the 2 s window after which Update drops the whole forecast.
			timeSinceLastFutureDamage = 0;
		}

		public void ReduceFutureDamage(double _damage) {
			futureDamage = Math.Max(0, futureDamage-_damage);
		}

		/// <summary>
		/// Heals both confirmed and forecast damage, each floored at 0. Continuous heals are summed
		/// for Update to show later; one-off positive heals show a number at once.
		/// </summary>
		public void AddHealth(double _val,  bool _isContinous = false) {
			damage -= _val;
			if (damage < 0) {
				damage = 0;
			}

			futureDamage -= _val;
			if (futureDamage < 0) {
				futureDamage = 0;
			}

			if (_isContinous) {
				accumulatedHealth += _val;
			} else if (InGameUIController.Instance != null && _val > 0) {
				InGameUIController.Instance.AddHealText(ColliderPosition, _val);
			}
		}

		public void SetInvincible(bool _on) {
			isInvincible = _on;
		}

		/// <summary>
		/// Elite bosses scale incoming damage by the EliteBossDamage boost. Players first roll
		/// evasion, which zeroes the hit. They then take a weapon-type resistance and, for hits
		/// from an elite boss, an elite-boss resistance. Each resistance subtracts the difference
		/// between the boosted value and the damage: if 100 boosts to 120, diff is 20 and 80
		/// remains, floored at 0.
		/// </summary>
		double modifyDamageRegardingBoosts(DamageContext _ctx, double _damage) {
			if (damageReceiverType == DamageReceiverType.EliteBoss) {
				_damage = BoostHelper.CalculateBoostedValue(_damage, BoostQueryType.EliteBossDamage);
			}
			else if (damageReceiverType == DamageReceiverType.Player) {
				double evasion = BoostHelper.CalculateBoostedValue(0, BoostQueryType.Evasion);
				if (_ctx.CheckRNG((float) evasion)) {
					if (InGameUIController.Instance != null) {
						InGameUIController.Instance.AddDodgeText(ColliderPosition);
					}
					_damage = 0;
				}

				double resoitance = _damage;
				if (_ctx.DamageType == WeaponType.Projectile) {
					resoitance = BoostHelper.CalculateBoostedValue(_damage, BoostQueryType.ProjectileResistance);
				} else if (_ctx.DamageType == WeaponType.Bomb) {
					resoitance = BoostHelper.CalculateBoostedValue(_damage, BoostQueryType.ExplosionResistenace);
				}
				else if (_ctx.DamageType == WeaponType.Laser) {
					resoitance = BoostHelper.CalculateBoostedValue(_damage, BoostQueryType.LaserResistance);
				}
				else if (_ctx.DamageType == WeaponType.Missile) {
					resoitance = BoostHelper.CalculateBoostedValue(_damage, BoostQueryType.MissileResistance);
				}
				double diff = resoitance - _damage;
				_damage -= diff;
				if (_damage < 0) {
					_damage = 0;
				}

				if (_ctx.DamageSource == DamageReceiverType.EliteBoss) {
					resoitance = BoostHelper.CalculateBoostedValue(_damage, BoostQueryType.EliteBossResistance);
					diff = resoitance - _damage;
					_damage -= diff;
					if (_damage < 0) {
						_damage = 0;
					}
				}
			}
			return _damage;
		}

		/// <summary>
		/// Predicts what this hit would remove from shield and health together, without changing
		/// state: 100 damage against a shield holding 30 with 50 health left gives 30 + min(50, 70)
		/// = 80.
		/// </summary>
		public double GetAppliedDamage(double _damage, DamageContext _damageContext) {
			_damage = modifyDamageRegardingBoosts(_damageContext, _damage);
			double totalInflicted = _damage;
			double dmgInEntity = 0;
			if (shield != null) {
				totalInflicted = shield.TestUseCapacity(_damage);
				dmgInEntity += (_damage - totalInflicted);
			}
			double healthInEntity = maxHealth - damage;
			dmgInEntity += Math.Min(healthInEntity, totalInflicted);

			return dmgInEntity;
		}

		public void AddDamage(double _damage, DamageContext _damageContext, bool _reduceFutureDamage, bool _isCrit) {
			_damage = modifyDamageRegardingBoosts(_damageContext, _damage);
			// The forecast is settled before the alive and invincibility checks, so a hit on a
			// dead or invincible object still clears its share of the forecast.
			if (_reduceFutureDamage) {
				ReduceFutureDamage(_damage);
			}
			if (!alive || isInvincible) {
				return;
			}

			// Listeners react before a killing hit; the checks are repeated below because a
			// handler may make the object invincible or end its life.
			if (IsLethalDamage(_damage)) {
				if (beforeLethalDamage != null) {
					beforeLethalDamage.Invoke(this);
				}
			}

			if (!alive || isInvincible) {
				return;
			}
			
			double appliedDamage = _damage;
			if (shield != null) {
				// UseCapacity returns the overflow that gets past the shield, and any overflow
				// removes the shield. With EnemyShield, running dry also raises its end event,
				// which can remove the shield before the check below runs.
				appliedDamage =	shield.UseCapacity(_damage);
				if (appliedDamage > 0) {
					RemoveShield();
				}
			}
			
			damage += appliedDamage;
			// Laser damage is batched for later text; every other type shows its number now.
			if (_damageContext.DamageType == WeaponType.Laser) {
				accumulatedDamage += appliedDamage;
				containsAccumulatedCrit |= _isCrit;
			}
			else if (appliedDamage > 0 && InGameUIController.Instance != null){
				InGameUIController.Instance.AddDamageText(ColliderPosition, appliedDamage, _isCrit);
			}

			if (damageReceived != null) {
				damageReceived.Invoke();
			}

			// Death first shows any pending laser total so that number still appears, then marks
			// the object dead before Died runs.
			if (damage >= maxHealth) {
				if (accumulatedDamage > 0) {
					if (InGameUIController.Instance != null) {
						InGameUIController.Instance.AddDamageText(ColliderPosition, accumulatedDamage, _isCrit || containsAccumulatedCrit);
					}
					accumulatedDamage = 0;
					containsAccumulatedCrit = false;
				}
				alive = false;

				if (died != null) {
					died.Invoke(this);
				}
			}
		}

		void Update() {
			timeSinceLastFutureDamage += TimeManager.DeltaTime;
			// A forecast left for more than 2 s without a new AddFutureDamage call is dropped
			// entirely.
			if (timeSinceLastFutureDamage > 2f && futureDamage > 0) {
				futureDamage = 0;
				timeSinceLastFutureDamage = 0;
			}

			damageTimer += TimeManager.DeltaTime;
			// Subtracting 0.1 rather than zeroing keeps the cadence steady when frames run long.
			if (damageTimer > 0.1f) {
				damageTimer -= 0.1f;

				//damage and heal texts
				if (accumulatedDamage >= 1) {
					InGameUIController.Instance.AddDamageText(ColliderPosition, accumulatedDamage, containsAccumulatedCrit);
					accumulatedDamage = 0;
					containsAccumulatedCrit = false;
				}
				if (accumulatedHealth >= 1) {
					InGameUIController.Instance.AddHealText(ColliderPosition, accumulatedHealth);
					accumulatedHealth = 0;
				}
			}

			if (Regenerate) {
				regenerationTimer += TimeManager.DeltaTime;
				if (regenerationTimer >= RegenerationInervall) {
					regenerationTimer -= RegenerationInervall;
					double regen = RegenerationPercentage * maxHealth;
					damage = Math.Max(0, damage - regen);
				}
			}
		}

		public void onObjectReleased(GameObject _releasedObject) {
			if (objectReleased != null) {
				objectReleased.Invoke(this);
			}
		}

		/// <summary>
		/// Any receiver type set earlier is replaced here by Default, or by Player on the "Player"
		/// layer, so SetDamageReceiverType must be called after Reset. Max health, shield and
		/// regeneration timer are kept.
		/// </summary>
		public void Reset() {
			accumulatedHealth = 0;
			accumulatedDamage = 0;
			damage = 0;
			futureDamage = 0;
			alive = true;
			damageTimer = 0;
			isInvincible = false;
			
			damageReceiverType = DamageReceiverType.Default;
			if (gameObject.layer == LayerMask.NameToLayer("Player")) {
				damageReceiverType = DamageReceiverType.Player;
			}
		}


		public bool DoSanityCheck() {
			var result = true;

			// Searches child objects too, so the trigger collider may sit on a child.
			if (!gameObject.GetComponentInChildren<Collider>()) {
				Debug.LogWarning("Destructible should have a Collider attached.", gameObject);
				result = false;
			}
			else {
				var collider = gameObject.GetComponentInChildren<Collider>();
				if (!collider.isTrigger) {
					Debug.LogWarning("Destructible Collider should be marked as Trigger! " + gameObject.name, gameObject);
					result = false;
				}
			}
			return result;
		}
	}
}
