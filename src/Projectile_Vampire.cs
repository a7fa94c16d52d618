/*
 * An ability fires a ProjectileWeapon once through its pattern while playing a set of particle
 * systems. Damage is the ability value scaled by DamageFactor and boosted, then passed to the
 * weapon as DPS. Activate starts the weapon and the particles, and the completion callback runs
 * when the weapon's state machine finishes. Release and destroy stop and clear the particles.
 */
using System.Collections.Generic;

using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.conditions;
using aldetor.statemachine;
using aldetor.ui;

namespace aldetor
{
	public class Projectile_Vampire : IAbility, IPoolingAware 
	{
		public double DamageFactor;
		public ProjectileWeapon Weapon;

		private System.Action completionCallback;
		private bool isPlayerWeapon = true;
		public List<ParticleSystem> Particles = new List<ParticleSystem>();
		
		private void Awake()
		{
		}

		/// <summary>
		/// Stop followed by Clear also removes particles already emitted, so a reused instance
		/// shows nothing left over.
		/// </summary>
		private void cleanParticles()
		{
			for (int i = 0; i < Particles.Count; i++)
			{
				Particles[i].Stop();
				Particles[i].Clear();
			}
		}

		public override void Activate(System.Action _callback)
		{
			completionCallback = _callback;

			Weapon.StateMachineCompleted += onWeaponCompleted;
			Weapon.ActivateWeapon();
			// The particles are not stopped when the weapon completes; they play until
			// cleanParticles runs on release or destroy.
			for (int i = 0; i < Particles.Count; i++)
			{
				Particles[i].Play();
			}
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
			cleanParticles();
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			AbilityManager.Instance.Reset -= onAbilityReset;
			//remove missile when released, if abandoned
			cleanParticles();
			// A released object other than this one makes the ability release itself too.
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
				
				// Parented to the ship at zero offset, and Update holds it there every frame.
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
			// With _val 40 and DamageFactor 0.25, the DPS before the boost is 10.
			double damage = BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.ProjectileAbilityDamage, null);
			return damage;
		}		
	}
}
