/*
 * An ability fires a ProjectileWeapon for a boosted number of loops. Activate writes the boosted
 * LoopCount into the weapon's jump conditions that test LoopVariable. It then subscribes to the
 * weapon's completion and starts the weapon, and runs the ability's callback once the weapon's
 * state machine finishes. SetAbilityValue turns the boosted ability value into weapon DPS. Reset
 * and Update keep the object at the player ship's origin.
 */
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.conditions;
using aldetor.statemachine;
using aldetor.ui;

namespace aldetor
{
	public class Projectile_GattlingGun : IAbility, IPoolingAware 
	{
		public ProjectileWeapon Weapon;
		public string LoopVariable;
		public int LoopCount;
		
		private System.Action completionCallback;
		private bool isPlayerWeapon = true;
		
		private void Awake()
		{
		}
		
		//sets the boosted loop count on every jump condition that checks the context variable named LoopVariable
		public override void Activate(System.Action _callback)
		{
			completionCallback = _callback;
			
			// These edits have to precede Weapon.ActivateWeapon, which builds its state machine
			// from a clone of Weapon.Commands.
			ProjectileWeaponStateCmdList commandsCopy = Weapon.Commands;
			
			//set the values for cmds
			for (int i = 0; i < commandsCopy.Commands.Count; i++)
			{
				IStateCmd cmd = commandsCopy.Commands[i];
				
				if (cmd is JumpCmd)
				{
					//loop cmd
					JumpCmd jumpCmd = cmd as JumpCmd;
					
					//look for embedded condition context var
					for (int j = 0; j < jumpCmd.Condition.Conditions.Count; j++)
					{
						IGameCondition condition = jumpCmd.Condition.Conditions[j];
						
						if (condition is ContextVariableCondition)
						{
							//context var condition
							ContextVariableCondition contextVariableCondition = condition as ContextVariableCondition;
							// Only conditions naming LoopVariable are changed; if none match, the
							// loops keep their configured values.
							if (contextVariableCondition.VariableName == LoopVariable)
							{
								contextVariableCondition.Value = BoostHelper.CalculateBoostedValue(LoopCount, BoostQueryType.GattlingGunDuration, null);
							}
						}
					}
				}
			}
			Weapon.StateMachineCompleted += onWeaponCompleted;
			Weapon.ActivateWeapon();
		}

		private void onWeaponCompleted()
		{
			// Unsubscribing here keeps a later run of the weapon from invoking this ability's
			// callback again.
			Weapon.StateMachineCompleted -= onWeaponCompleted;
			System.Action callback = completionCallback;
			completionCallback = null;
			if (callback != null)
			{
				callback();
			}
		}

		public override void SetAbilityValue(double _val)
		{
			double testVal = GetFinalAbilityValue(_val);
			// SetDPS spreads the damage over the pattern's wait durations, and the loop count set
			// in Activate does not enter that calculation.
			Weapon.SetDPS(testVal);
		}
		
		public override double GetDefaultCritChance()
		{
			return Weapon.GetDefaultCritChance();
		}
		
		public override double GetDefaultCritFactor()
		{
			return Weapon.GetDefaultCritFactor();
		}
		
		public override void SetCritStats(double _chance, double _factor)
		{
			Weapon.SetCritStats(_chance, _factor);
		}
		
		private void OnDestroy()
		{
			AbilityManager.Instance.Reset -= onAbilityReset;
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			// A released object other than this one makes the ability release itself too.
			AbilityManager.Instance.Reset -= onAbilityReset;
			//remove missile when released, if abandoned
			if (_releasedObject != this.gameObject)
			{
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			}
		}
		
		public void Reset()
		{
			if (PlayerShipHelper.PlayerShip != null)
			{
				PlayerShip playerShip = PlayerShipHelper.PlayerShip;
				
				// Parented to the ship itself, not ShipPartContainer, at zero offset and rotation.
				transform.SetParent(playerShip.transform, false);
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
			}
			
			AbilityManager.Instance.Reset += onAbilityReset;
		}
		
		private void onAbilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}
		
		void Update()
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
		
		public override double GetFinalAbilityValue(double _val)
		{
			// The ability value gets the projectile-ability damage boost and becomes the DPS
			// passed to the weapon.
			double damage = BoostHelper.CalculateBoostedValue(_val, BoostQueryType.ProjectileAbilityDamage, null);
			return damage;
		}		
	}
}
