/*
 * Drives pooled laser rays, one per entry in LaserPoints, as a weapon whose firing pattern is a
 * command list run by a MiniStateMachine. ActivateWeapon builds a new machine from a clone of
 * Commands, and Update ticks it with the game's delta time. When the machine completes, it is
 * cleared and StateMachineCompleted is raised. Damage is kept once per ray and pushed to every
 * ray, and ActivateBeam adds an independent crit roll per ray. Crit overrides from SetCritStats
 * stay in effect until the object is released back to the pool.
 */
using System;
using System.Collections.Generic;
using aldetor.statemachine;
using UnityEngine;

namespace aldetor {

	
	public class LaserWeapon : Weapon, IPoolingAware {
		
		/// <summary>
		/// BaseCritChance is compared inclusively against Random.value in [0,1], so 0 almost never
		/// crits and 1 always does; BaseCritFactor is the extra damage on a crit, added to 1.
		/// </summary>
		public double BaseCritChance;
		public double BaseCritFactor;

		/// <summary>
		/// -1 means no override; any value of 0 or more replaces the base stat in getCritFactor.
		/// </summary>
		private double overridenCritChance = -1;
		private double overridenCritFactor = -1;
		
		public LaserWeaponStateCmdList Commands = new LaserWeaponStateCmdList();
		public Prefetchable Laser;
		public bool UseTargetPoint;
		public Transform TargetPoint;
		public List<Transform> LaserPoints = new List<Transform>();
		public float Width;

		
		private List<LaserRay> lasers = new List<LaserRay>();
		private double damage;
		private bool targetsPlayer;
		private MiniStateMachine stateMachine;
		
		public event Action StateMachineCompleted;

		//---------------------------------------------
		//---------------------------------------------
		private void Awake() {
			// On the Enemy layer, Retarget aims the lasers at the player ship; on any other layer,
			// it aims them at enemies.
			targetsPlayer = gameObject.layer == LayerMask.NameToLayer("Enemy");
			
			for (int i = 0; i < LaserPoints.Count; i++) {
				var lInstance = PooledObjectManager.Instance.GetObject(Laser, Vector3.zero, Quaternion.identity);
				// With worldPositionStays false, the zero position and identity rotation become
				// local values, so each ray sits exactly on its laser point.
				lInstance.transform.SetParent(LaserPoints[i], false);
				var ray = lInstance.GetComponent<LaserRay>();
				ray.SetWidth(Width);
				ray.SetTargetMode(LaserRay.TargetMode.Follow);
				
				if (UseTargetPoint) {
					ray.UseTargetPoint(TargetPoint);
				}else
					ray.UseTargetPoint(null);
					
				lasers.Add(ray);
			}

			// Pushes the current damage, still 0 until SetDamage or SetDPS runs, to the new rays.
			updateDamage();
		}
		
		public Destructible GetTarget() {
			for (int i = 0; i < lasers.Count; i++) {
				if (lasers[i].Target != null) {
					return lasers[i].Target;
				}
			}
			return null;
		}
		
		//---------------------------------------------
		//---------------------------------------------
		private void Update() {
			// stateMachine is null before the first ActivateWeapon and after completion or pool
			// release, so no commands run in those states.
			if (stateMachine != null) {
				stateMachine.Update(TimeManager.DeltaTime);
			}
		}
		
		
		//---------------------------------------------
		//---------------------------------------------
		private void updateDamage() {
			for (int i = 0; i < lasers.Count; i++) {
				lasers[i].SetDamage(damage, false);
			}
		}
		
		//-------------------------------------------------
		//-------------------------------------------------		
		public override void SetSpeedFactor(double _speedFactor) {

		}
		
		//-------------------------------------------------
		//-------------------------------------------------		
		public override void SetDamage(double _damage) {
			damage = _damage;
			updateDamage();
		}
		
		private float getBeamFactor() {
			// Total duration of every WaitCmd in the command list, whether the beam is on or off.
			List<WaitCmd> wCmds = this.Commands.GetCommands<WaitCmd>();
			float fullTime = 0f;
			for (int i = 0; i < wCmds.Count; i++)
				fullTime += wCmds[i].Duration;
			
			
			float beamTime = 0f;
			bool isBeamActive = false;
			// Walks the commands in order, treating Activate and Deactivate beam commands as a
			// switch, and adds each WaitCmd met while the switch is on to beamTime.
			for (int i = 0; i < this.Commands.Commands.Count; i++) {
				IStateCmd state = this.Commands.Commands[i];
				if (state is LaserBeamCmd) {
					LaserBeamCmd beamCmd = (state as LaserBeamCmd);
					if (beamCmd.ActionType == LaserBeamCmd.LaserBeamCmdType.Activate) {
						isBeamActive = true;
					}
					
					if (beamCmd.ActionType == LaserBeamCmd.LaserBeamCmdType.Deactivate) {
						isBeamActive = false;
					}
				}
				
				if (isBeamActive) {
					if (state is WaitCmd) {
						WaitCmd waitCmd = (state as WaitCmd);
						beamTime += waitCmd.Duration;
					}
				}
			}

			// Ratio of full cycle to beam-on time, e.g. waits of 1.5 s off and 0.5 s on give 2.0 /
			// 0.5 = 4; with no beam-on wait the factor is 1.
			if (beamTime > 0)
				return fullTime/beamTime;
			
			return 1;
		}
		//-------------------------------------------------
		//-------------------------------------------------		
		public override void SetDPS(double _dps) {
			float factor = getBeamFactor();
			// DPS is scaled by the beam factor and split evenly across rays, e.g. factor 4, DPS
			// 100 and two rays give 4 * 100 / 2 = 200 per ray.
			damage = factor * _dps / lasers.Count;
			updateDamage();
		}
		//-------------------------------------------------
		//-------------------------------------------------		
		public override void SetTarget(Destructible _target) {
						
		}

		public override double GetDefaultCritChance() {
			return BaseCritChance;
		}

		public override double GetDefaultCritFactor() {
			return BaseCritFactor;
		}

		public override void SetCritStats(double _chance, double _factor) {
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}
		
		private double getCritFactor() {
			double chance = BaseCritChance;
			if (overridenCritChance >= 0) {
				chance = overridenCritChance;
			}

			// On a crit the multiplier is 1 + factor, e.g. factor 0.5 gives 1.5 times damage;
			// otherwise it is 1.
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
		
		//-------------------------------------------------
		//-------------------------------------------------		
		public override void SetBoost(bool _val) { //unused

		}
		
		public void Retarget() {
			if (targetsPlayer) {
				for (int i = 0; i < lasers.Count; i++) {
					lasers[i].SetTargetType(LaserRay.LaserTargetType.Player);
					
					if(PlayerShipHelper.PlayerShip != null)
					{
						PlayerShip playerShip = PlayerShipHelper.PlayerShip;
						lasers[i].SetTarget(playerShip.Destructible);
					}
				}
				
			} else {
				// All rays share the one enemy with most health; with none, each ray keeps its
				// previous target but still gets Follow mode and the Enemy target type.
				Enemy enemy = EnemyManager.Instance.GetEnemyWithMostHealth();			
				for (int i = 0; i < lasers.Count; i++) {
					if (enemy != null)
						lasers[i].SetTarget(enemy.Destructible);
					lasers[i].SetTargetMode(LaserRay.TargetMode.Follow);
					lasers[i].SetTargetType(LaserRay.LaserTargetType.Enemy);
				}
			
			}
		}

		public void ActivateBeam() {
			for (int i = 0; i < lasers.Count; i++) {
				// Each ray rolls its own crit, and it is flagged critical only when the multiplier
				// exceeds 1, so a crit factor of 0 never shows as a crit.
				var critFactor = getCritFactor();
				lasers[i].SetDamage(damage * critFactor, critFactor > 1);
				lasers[i].Activate();
			}
		}
		
		public void DeactivateBeam() {
			for (int i = 0; i < lasers.Count; i++)
				lasers[i].Deactivate();
		}
			
		//---------------------------------------------
		//---------------------------------------------
		public override void ActivateWeapon() {
			// Unhooking the replaced machine stops it from raising StateMachineCompleted later.
			if(stateMachine != null)
				stateMachine.CommandCompleted -= onStateMachineCompleted;
			
			stateMachine = new MiniStateMachine(Commands.Clone());
			stateMachine.Context.SetGameObject(gameObject, true);
			stateMachine.CommandCompleted += onStateMachineCompleted;
			
			stateMachine.Activate();
		}

		//---------------------------------------------
		//---------------------------------------------
		public override void DeactivateWeapon() {
			
		}
		
		//---------------------------------------------
		//---------------------------------------------
		private void onStateMachineCompleted(MiniStateMachine _miniStateMachine) {
			// Clearing stateMachine before raising the event lets a handler call ActivateWeapon
			// again without its new machine being discarded afterwards.
			if (stateMachine != null) {
				stateMachine.CommandCompleted -= onStateMachineCompleted;
				stateMachine = null;
			}
			
			if (StateMachineCompleted != null) {
				StateMachineCompleted();
			}
		}

		//---------------------------------------------
		//---------------------------------------------
		public void onObjectReleased(GameObject _releasedObject) {
			// Restores the base crit stats for the next use of this pooled object, and drops any
			// running machine without raising StateMachineCompleted.
			overridenCritChance = -1;
			overridenCritFactor = -1;
			
			if (stateMachine != null) {
				stateMachine.CommandCompleted -= onStateMachineCompleted;
				stateMachine = null;
			}
		}

		//---------------------------------------------
		//---------------------------------------------
		public void Reset() {

		}
	}
} // namespace aldetor
