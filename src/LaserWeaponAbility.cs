/*
 * Wraps a LaserWeapon as an ability. Activate starts the weapon's command sequence and calls the
 * completion callback once the weapon reports it has finished. Ability values become the weapon's
 * DPS after multiplying by DPSFactor and, for objects on the Player layer, applying the laser
 * ability boost. Reset attaches the object to the player ship and ties its lifetime to
 * AbilityManager.Reset, which returns it to the pool.
 */
using System;
using aldetor.config;
using aldetor.debug;
using aldetor.statemachine;
using UnityEngine;

namespace aldetor {
	
	public class LaserWeaponAbility : IAbility, IPoolingAware {

		
		public LaserWeapon Weapon;
		public double DPSFactor = 1;

		private Action completionCallback;
		
		private bool isPlayerWeapon;
		//---------------------------------------------
		//---------------------------------------------
		private void Awake() {
			isPlayerWeapon = gameObject.layer == LayerMask.NameToLayer("Player");
		}
		
		//---------------------------------------------
		//---------------------------------------------
		public override void Activate(Action _callback) {
			completionCallback = _callback;
			// The handler is removed again in onWeaponCompleted after the first completion it
			// receives.
			Weapon.StateMachineCompleted += onWeaponCompleted;
			Weapon.ActivateWeapon();
		}

		//---------------------------------------------
		//---------------------------------------------
		private void onWeaponCompleted() {
			Weapon.StateMachineCompleted -= onWeaponCompleted;
			
			//---------------------------------------------
			Action callback = completionCallback;
			// The callback is cleared before it runs, so a callback that activates the ability
			// again keeps its newly stored callback.
			completionCallback = null;
			if (callback != null)
				callback();
		}

		//---------------------------------------------
		//---------------------------------------------
		public override void SetAbilityValue(double _val) {
			// E.g. value 50 with DPSFactor 2 gives 100, which player-layer objects then pass
			// through the boost; GetFinalAbilityValue uses the same formula without touching the
			// weapon.
			double dmg = isPlayerWeapon ? BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.LaserAbilityDamage) : _val * DPSFactor;
			Weapon.SetDPS(dmg);
		}

		public override double GetDefaultCritChance() {
			return Weapon.GetDefaultCritChance();
		}

		public override double GetDefaultCritFactor() {
			return Weapon.GetDefaultCritFactor();
		}

		public override void SetCritStats(double _chance, double _factor) {
			Weapon.SetCritStats(_chance, _factor);
		}

		//---------------------------------------------
		//---------------------------------------------
		private void OnDestroy() {
			AbilityManager.Instance.Reset -= onabilityReset;
		}
		
		//---------------------------------------------
		//---------------------------------------------
		public void onObjectReleased(GameObject _releasedObject) {
			AbilityManager.Instance.Reset -= onabilityReset;
			
			// When the release came from another object, this ability releases its own object as
			// well.
			if (_releasedObject != gameObject) {
				PooledObjectManager.Instance.ReleaseObject(gameObject);
			}
		}

		//---------------------------------------------
		//---------------------------------------------
		public void Reset() {
			if(PlayerShipHelper.PlayerShip != null)
			{
				PlayerShip playerShip = PlayerShipHelper.PlayerShip;
				transform.SetParent(playerShip.ShipPartContainer.transform, false);
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
			}

			// Subscribed on each Reset and removed on release or destroy, so an ability reset
			// returns this object to the pool.
			AbilityManager.Instance.Reset += onabilityReset;
		}

		//---------------------------------------------
		//---------------------------------------------
		private void onabilityReset() {
			if(PooledObjectManager.Instance != null)
			{
				PooledObjectManager.Instance.ReleaseObject(gameObject);
			}
		}

		//---------------------------------------------
		//---------------------------------------------
		private void Update() {
			// Pins the object to its parent's origin and orientation every frame.
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}

		public override double GetFinalAbilityValue(double _val) {
			if (isPlayerWeapon) {
				return BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.LaserAbilityDamage);
			}
			return _val * DPSFactor;
		}
	}
} // namespace aldetor
