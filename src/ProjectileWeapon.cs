/*
 * A weapon launches pooled MissileProjectile shots. ActivateWeapon sets its fire pattern running
 * as a MiniStateMachine built from Commands, and Update ticks that machine. Shoot creates each
 * missile and sets its damage, a per-shot crit roll, speed, a two-point start path and a target.
 * An Enemy-layer weapon aims at the player and must pass the level's damage budget, while other
 * weapons aim at a preset or nearest enemy. When the machine completes, the weapon drops it and
 * raises StateMachineCompleted.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.conditions;

namespace aldetor
{
	public class ProjectileWeapon : Weapon, IPoolingAware
	{
		public WeaponType DefaultWeaponType = WeaponType.Projectile;
		
		public Prefetchable Projectile;
		
		public float ControllPointDistance = 1f;
		
		public float Speed;
		public double BaseCritChance;
		public double BaseCritFactor;
		
		/// <summary>
		/// A null machine means the weapon is not firing; ActivateWeapon creates the machine and
		/// DeactivateWeapon or completion clear it.
		/// </summary>
		private statemachine.MiniStateMachine stateMachine;
		
		private bool targetsPlayer;
		private double damage;
		private float speedFactor;
		private Destructible nextTarget;
		private DamageContext damageContext;
		private WeaponType weaponType;
		
		public statemachine.ProjectileWeaponStateCmdList Commands = new statemachine.ProjectileWeaponStateCmdList();

		public event System.Action StateMachineCompleted;
		
		private void Awake()
		{
			damageContext = new DamageContext();
			
			// The targeting side is decided once here, from the layer the object has at Awake.
			targetsPlayer = gameObject.layer == LayerMask.NameToLayer("Enemy");
			
			weaponType = DefaultWeaponType;
			
			if (ControllPointDistance < 1)
			{
				// Distances below 1 are raised to 1, so a configured 0.3 becomes 1.
				ControllPointDistance = 1.0f;
			}
		}
		
		public WeaponType WeaponType
		{
			get
			{
				return weaponType;
			}
		}

		public void Shoot(Transform _transform)
		{
			// Enemy shots must fit the damage budget of LevelContext or, failing that,
			// EventLevelContext; the same amount is checked and then committed. With neither
			// context present, no shot is fired.
			if (targetsPlayer)
			{
				if (LevelContext.Instance != null)
				{
					if (!LevelContext.Instance.IsDamageAllowedForGroup(damage))
					{
						return;
					}

					LevelContext.Instance.CommitDamage(damage);
				}
				else if (EventLevelContext.Instance != null)
				{
					if (!EventLevelContext.Instance.IsDamageAllowedForGroup(damage))
					{
						return;
					}

					EventLevelContext.Instance.CommitDamage(damage);
				}
				else
				{
					return;
				}
			}

			Prefetchable p = Projectile;
			GameObject inst = PooledObjectManager.Instance.GetObject(p, _transform.position, _transform.rotation);
			MissileProjectile proj = inst.GetComponent<MissileProjectile>();
			// Crit is rolled per shot: damage 10 with a factor of 1.5 gives a 15-damage missile
			// flagged as a crit.
			double critFactor = getCritFactor();
			proj.SetDamage(damage * critFactor, critFactor > 1.0);
			proj.SetSpeed(Speed * speedFactor);
			
			List<Vector3> points = new List<Vector3>();
			points.Add(_transform.position);
			// The second path point lies ControllPointDistance ahead of the muzzle along its
			// facing.
			Vector3 p1 = _transform.position + _transform.rotation * (Vector3.forward * ControllPointDistance);
			points.Add(p1);
			proj.SetStartPath(points);
			damageContext.UpdateRNG();
			proj.SetDamageContext(damageContext.Clone());
			
			if (targetsPlayer && PlayerShipHelper.PlayerShip != null)
			{
				proj.SetTarget(PlayerShipHelper.PlayerShip.Destructible, false);
			}
			else
			{
				Destructible target = null;
				// A target given by SetTarget is kept while it stays targetable; once it is not,
				// it is dropped and the nearest enemy to this weapon is used.
				if (nextTarget != null)
				{
					if (nextTarget.IsTargetable)
					{
						target = nextTarget;
					}
					else
					{
						nextTarget = null;
					}
				}
				
				if (target == null)
				{
					Enemy enemy = EnemyManager.Instance.GetNearestEnemy(gameObject.transform.position);
					if (enemy)
					{
						target = enemy.GetComponent<Destructible>();
					}
				}
				
				if (target != null)
				{
					// The target is told of the incoming damage before the missile is aimed;
					// proj.Damage already includes the crit.
					target.AddFutureDamage(proj.Damage, damageContext.Clone());
					proj.SetTarget(target, true);
				}
				// The missile may look for a new target whether or not one was found here.
				proj.SetSearchNewTarget(true);
			}
		}

		private void Update()
		{
			if (stateMachine != null)
			{
				float deltaT = TimeManager.DeltaTime;
				// Enemy weapons step their fire pattern on the non-player clock, the same one
				// ProjectileManager uses for enemy projectiles.
				if (targetsPlayer)
				{
					deltaT = TimeManager.NonPlayerDeltaTime;
				}
				
				stateMachine.Update(deltaT);	
			}

		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			// Crit overrides go back to -1 so a reused weapon starts with its base crit values.
			overridenCritChance = -1;
			overridenCritFactor = -1;
			stateMachine = null;
		}
		
		/// <summary>
		/// The damage source is Player for a weapon on the Player layer, EliteBoss under an
		/// elite-boss Enemy parent, and Default otherwise.
		/// </summary>
		public void Reset()
		{
			speedFactor = 1.0f;
			
			damageContext.DamageType = this.WeaponType;
			damageContext.DamageSource = Destructible.DamageReceiverType.Default;
			
			if (this.gameObject.layer == LayerMask.NameToLayer("Player"))
			{
				damageContext.DamageSource = Destructible.DamageReceiverType.Player;
			}
			else
			{
				Enemy enemy = GetComponentInParent<Enemy>();
				if (enemy != null && enemy.IsEliteBoss)
				{
					damageContext.DamageSource = Destructible.DamageReceiverType.EliteBoss;
				}
			}

		}
		
		private void onStateMachineCompleted(statemachine.MiniStateMachine _miniStateMachine)
		{
			// The machine is unsubscribed and cleared before the event is raised, so a listener
			// can start a new run with ActivateWeapon.
			if (stateMachine != null)
			{
				stateMachine.CommandCompleted -= onStateMachineCompleted;
				stateMachine = null;
			}

			if (StateMachineCompleted != null)
			{
				StateMachineCompleted();
			}
		}
		
		public override void SetSpeedFactor(double _speedFactor)
		{
			speedFactor = (float) _speedFactor;
		}
		
		public override void SetDamage(double _damage)
		{
			damage = _damage;
		}
		
		/// <summary>
		/// Spreads the DPS over one pass of the pattern: wait durations 0.5 and 0.5 with DPS 30 and
		/// three launch commands give (1 * 30) / 3 = 10 per shot.
		/// </summary>
		public override void SetDPS(double _dps)
		{
			List<statemachine.WaitCmd> waitCmds = Commands.GetCommands<statemachine.WaitCmd>();
			float duration = 0;
			for (int i = 0; i < waitCmds.Count; i++)
			{
				duration += waitCmds[i].Duration;
			}

			List<statemachine.LaunchProjectileCmd> launchCmds = Commands.GetCommands<statemachine.LaunchProjectileCmd>();
			damage =  (duration * _dps) / launchCmds.Count;
		}
		
		public override void SetTarget(Destructible _target)
		{
			nextTarget = _target;
		}
		
		public override double GetDefaultCritChance()
		{
			return BaseCritChance;
		}
		
		public override double GetDefaultCritFactor()
		{
			return BaseCritFactor;
		}

		/// <summary>
		/// -1 marks no override; SetCritStats stores values that getCritFactor prefers over the
		/// base ones when they are 0 or above.
		/// </summary>
		private double overridenCritChance = -1;
		private double overridenCritFactor = -1;
		
		public override void SetCritStats(double _chance, double _factor)
		{
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}
		
		private double getCritFactor()
		{
			double critChance = BaseCritChance;
			if (overridenCritChance >= 0.0)
			{
				critChance = overridenCritChance;
			}

			if (Random.value <= critChance)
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

		public override void SetBoost(bool _val)
		{
		}

		/// <summary>
		/// Does nothing while a machine is running. Changes made to Commands before this call are
		/// in the clone the machine receives.
		/// </summary>
		public override void ActivateWeapon()
		{
			if (stateMachine == null)
			{
				stateMachine = new statemachine.MiniStateMachine(Commands.Clone());
				stateMachine.Context.SetGameObject(this.gameObject, false, true);
				stateMachine.CommandCompleted += onStateMachineCompleted;
				stateMachine.Activate(null);
			}
		}
		
		/// <summary>
		/// Stops the pattern without raising StateMachineCompleted.
		/// </summary>
		public override void DeactivateWeapon()
		{
			if (stateMachine != null)
			{
				stateMachine.CommandCompleted -= onStateMachineCompleted;
				stateMachine = null;
			}
		}
	}
}
