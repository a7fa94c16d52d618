/*
 * A pooled player shield absorbs damage like a capacity shield, and when depleted it detonates
 * against every enemy. UseCapacity starts the explosion particles and raises two flags on
 * depletion instead of releasing at once. Update then applies bomb damage after DamageDelay, and
 * releases the object and runs the callback once every particle system has stopped.
 * SetAbilityValue derives both capacity and bomb damage from one value. Reset rebinds the shield
 * to the ship and UI and clears the explosion state for a reused instance.
 */
using System.Collections.Generic;

using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.statemachine;
using aldetor.ui;

namespace aldetor
{
	[RequireComponent(typeof(Prefetchable))]
	public class PlayerEMPShield : IAbility, IShield, IPoolingAware 
	{
		[Header("Shield")]
		public Vector3 Offset;
		public Collider ColliderObj;
		public double CapacityFactor;
		[Header("Bomb")]
		public double BaseCritChance;
		public double BaseCritFactor;
		public double DamageFactor;
		public float DamageDelay;
		public Prefetchable OnHitExplosion;
		private double shieldCapacity;
		public event System.Action<IShield> CapacityUsed;
		public List<ParticleSystem> ExplosionParticles = new List<ParticleSystem>();
		private double currentCapacity;
		private System.Action completionCallback;

		/// <summary>
		/// A single damage context is built here with the player as source and bomb as type;
		/// doExplosionDamage hands each enemy a clone of it.
		/// </summary>
		private void Awake()
		{
			//initialize damage context
			damageContext = new DamageContext();
			damageContext.DamageSource = Destructible.DamageReceiverType.Player;
			damageContext.DamageType = WeaponType.Bomb;
		}

		public float CapacityPercentage
		{
			get 
			{
				return (float)(currentCapacity / shieldCapacity);
			}
		}

		private void setCapacity(double _capacity)
		{
			shieldCapacity = _capacity;
			currentCapacity = _capacity;
		}

		public Collider GetCollider()
		{
			return ColliderObj;
		}

		public void SetCapacityByHealth (double _health)
		{
		}
		
		/// <summary>
		/// Depletion starts the particles and sets waitForExplosion and waitForDamage, and Update
		/// carries out the rest. With the shield already at 0, any positive hit passes through in
		/// full and replays the particles.
		/// </summary>
		public double UseCapacity(double _val)
		{
			if (currentCapacity >= _val)
			{
				currentCapacity -= _val;
				return 0.0;
			}

			double returnValue = _val - currentCapacity;
			currentCapacity = 0.0;

			for (int i = 0; i < ExplosionParticles.Count; i++)
			{
				ExplosionParticles[i].Play();
			}
			waitForExplosion = true;
			waitForDamage = true;

			return returnValue;
		}

		private bool waitForExplosion;
		private bool waitForDamage;
		private double damage;

		private DamageContext damageContext;

		private float elapsedTime;
		private bool damageDone;
		
		/// <summary>
		/// Every enemy EnemyManager returns takes damage times its own crit roll, so one enemy can
		/// crit while another does not. The final argument marks the hit as a crit when the factor
		/// is above 1. OnHitExplosion is spawned at each enemy's position only if it is assigned.
		/// </summary>
		private void doExplosionDamage()
		{
			Debug.Log("Damage is: " + damage);

			List<Enemy> enemies = EnemyManager.Instance.GetAll();
			double totalDamage = 0;
			for (int i = 0; i < enemies.Count; i++)
			{
				if (OnHitExplosion != null)
				{
					PooledObjectManager.Instance.GetObject(OnHitExplosion, enemies[i].Position, Quaternion.identity);
				}
				{
					double critFactor = getCritFactor();
					enemies[i].Destructible.AddDamage(damage * critFactor, damageContext.Clone(), false, critFactor > 1);
					totalDamage += (damage * critFactor);
				}
			}
		}

		/// <summary>
		/// A negative value means no override, so getCritFactor uses BaseCritChance or
		/// BaseCritFactor instead.
		/// </summary>
		private double overridenCritChance = -1;
		private double overridenCritFactor = -1;
		
		/// <summary>
		/// Rolls Random.value against the chance and returns the damage multiplier. With chance
		/// 0.2, about one roll in five crits. With BaseCritFactor 0.5, a crit returns 1.5 and a
		/// miss returns 1.0. A chance of 1 or more always crits.
		/// </summary>
		private double getCritFactor()
		{
			double critChance = BaseCritChance;
			if (overridenCritChance >= 0.0)
			{
				critChance = overridenCritChance;
			}

			if (UnityEngine.Random.value <= critChance)
			{
				double critFactor = BaseCritFactor;
				if (overridenCritFactor >= 0.0)
				{
					critFactor = overridenCritFactor;
				}

				return 1.0 + critFactor;
			}
			
			return 1.0;
		}
		
		public double TestUseCapacity(double _val)
		{
			if (currentCapacity >= _val)
			{
				return 0.0;
			}
			
			return _val - currentCapacity;
		}
		
		/// <summary>
		/// elapsedTime advances by TimeManager.DeltaTime, so with a DamageDelay of 0.5 at 60 frames
		/// per second the bomb fires about 30 frames after depletion. The damage check runs before
		/// the release check in the same frame, so a delay of 0 damages before the release.
		/// </summary>
		private void Update()
		{
			transform.localPosition = Offset;
			transform.rotation = Quaternion.identity;

			if (waitForDamage)
			{
				elapsedTime += TimeManager.DeltaTime;
				if (elapsedTime >= DamageDelay)
				{
					doExplosionDamage();
					waitForDamage = false;
				}
			}
			
			// With an empty ExplosionParticles list, anyIsPlaying stays false and the release
			// happens on the first Update after depletion.
			if (waitForExplosion)
			{
				bool anyIsPlaying = false;
				for (int i = 0; i < ExplosionParticles.Count; i++)
				{
					if (ExplosionParticles[i].isPlaying)
					{
						anyIsPlaying = true;
						break;
					}
				}

				if (!anyIsPlaying)
				{
					// The callback is cleared before the release and invoked after it, the same
					// order as the capacity shield's depletion path.
					var callback = completionCallback;
					completionCallback = null;
					PooledObjectManager.Instance.ReleaseObject(this.gameObject);
					if (callback != null)
					{
						callback();
					}
				}
			}
		}
		
		private void OnDestroy()
		{
			AbilityManager.Instance.Reset -= onAbilityReset;
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			if (_releasedObject == this.gameObject)
			{
				AbilityManager.Instance.Reset -= onAbilityReset;
				PlayerShieldUI psui = FindObjectOfType<PlayerShieldUI>();
				if (psui != null)
				{
					psui.Unbind();
				}
				
				if (PlayerShipHelper.PlayerShip != null)
				{
					PlayerShip playerShip = PlayerShipHelper.PlayerShip;
					
					playerShip.Destructible.RemoveShield();
				}
			}
			else
			{
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			}
		}
		
		/// <summary>
		/// Besides attaching to the ship and UI, Reset clears both flags and the timer so a pooled
		/// instance starts idle; capacity and damage come only from SetAbilityValue.
		/// </summary>
		public void Reset()
		{
			if (PlayerShipHelper.PlayerShip != null)
			{
				PlayerShip playerShip = PlayerShipHelper.PlayerShip;
				
				transform.SetParent(playerShip.ShipPartContainer.transform, false);
				transform.localPosition = Offset;
				transform.rotation = Quaternion.identity;
				
				playerShip.Destructible.AddShield(this);
			}
			
			PlayerShieldUI psui = FindObjectOfType<PlayerShieldUI>();
			if (psui != null)
			{
				psui.Bind(this);
			}
			
			AbilityManager.Instance.Reset += onAbilityReset;

			waitForExplosion = false;
			waitForDamage = false;
			elapsedTime = 0;
		}
		
		private void onAbilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}
		
		public override void Activate(System.Action _callback)
		{
			completionCallback = _callback;
			// Called once per activation, before doExplosionDamage makes any clone of the context.
			damageContext.UpdateRNG();
		}
		
		public override void SetAbilityValue(double _val)
		{
			// One _val feeds two boosted results. With _val 100, CapacityFactor 2 and DamageFactor
			// 0.5, capacity is 200 and damage is 50 before their separate boosts.
			double testVal = BoostHelper.CalculateBoostedValue(_val * CapacityFactor, BoostQueryType.AbsorbCapacity, null);
			setCapacity(testVal);
			
			damage = BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.BombDamage, null);
		}
		
		public override double GetDefaultCritChance()
		{
			return 0;
		}
		
		public override double GetDefaultCritFactor()
		{
			return 0;
		}
		
		public override void SetCritStats(double _chance, double _factor)
		{
		}
		
		public override double GetFinalAbilityValue(double _val)
		{
			// Reports only the absorb capacity, not the bomb damage.
			return BoostHelper.CalculateBoostedValue(_val * CapacityFactor, BoostQueryType.AbsorbCapacity, null);
		}
	}
}
