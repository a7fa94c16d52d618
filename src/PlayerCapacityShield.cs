/*
 * A pooled player shield absorbs incoming damage up to a capacity and returns itself to the pool
 * once that capacity is gone. SetAbilityValue fills the capacity and Activate stores the
 * completion callback. Reset parents the shield to the player ship, registers it with the ship's
 * Destructible and binds the shield UI. UseCapacity drains the capacity and passes any overflow
 * back to the caller. onObjectReleased undoes the Reset bindings when the pool takes the object
 * back.
 */
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

using aldetor.config;
using aldetor.statemachine;
using aldetor.ui;

namespace aldetor
{
	[RequireComponent(typeof(Prefetchable))]
	public class PlayerCapacityShield : IAbility, IShield, IPoolingAware 
	{
		public Vector3 Offset;
		public Collider ColliderObj;
		public double CapacityFactor;
		private double shieldCapacity;
		private double currentCapacity;
		private System.Action completionCallback;

		public event System.Action<IShield> CapacityUsed;

		public float CapacityPercentage
		{
			get 
			{
				// Fraction of capacity left, for the UI: 30 remaining of 120 gives 0.25.
				return (float)(currentCapacity / shieldCapacity);
			}
		}

		/// <summary>
		/// Sets both the maximum and the current value, so every new capacity starts as a full
		/// shield.
		/// </summary>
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
		/// Returns the part of the hit the shield could not absorb. With 50 left, a hit of 20
		/// leaves 30 and returns 0. A hit of 80 returns 30, empties the shield, releases it and
		/// then runs the callback. A hit of exactly 50 leaves 0 and returns 0 without releasing,
		/// because the test is &gt;=.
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
			
			// The field is cleared before the release, so this activation's callback is invoked at
			// most once and only after the pool release has run.
			var callback = completionCallback;
			completionCallback = null;
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			if (callback != null)
			{
				callback();
			}
			
			return returnValue;
		}

		/// <summary>
		/// Computes the same overflow as UseCapacity without draining the shield or releasing it.
		/// </summary>
		public double TestUseCapacity(double _val)
		{
			if (currentCapacity >= _val)
			{
				return 0.0;
			}

			return _val - currentCapacity;
		}

		/// <summary>
		/// The offset and the world rotation are reapplied every frame, so the shield stays at its
		/// local offset and unrotated while the ship turns.
		/// </summary>
		private void Update()
		{
			transform.localPosition = Offset;
			transform.rotation = Quaternion.identity;
		}

		private void OnDestroy()
		{
			AbilityManager.Instance.Reset -= onAbilityReset;
		}

		/// <summary>
		/// When this object is released, it unhooks the reset listener, unbinds the UI and removes
		/// itself as the ship's shield. Notice of any other released object makes this shield
		/// release itself.
		/// </summary>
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

		public void Reset()
		{
			if (PlayerShipHelper.PlayerShip != null)
			{
				PlayerShip playerShip = PlayerShipHelper.PlayerShip;
				
				// With worldPositionStays set to false, Offset is applied in ShipPartContainer's
				// local space.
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
		}

		private void onAbilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}
		
		/// <summary>
		/// Only stores the callback; the shield already absorbs damage once Reset has registered
		/// it.
		/// </summary>
		public override void Activate(System.Action _callback)
		{
			completionCallback = _callback;
		}
		
		public override void SetAbilityValue(double _val)
		{
			// Capacity is the boosted _val * CapacityFactor, so _val 100 with factor 1.5 gives 150
			// before the boost.
			double testVal = BoostHelper.CalculateBoostedValue(_val * CapacityFactor, BoostQueryType.AbsorbCapacity, null);
			setCapacity(testVal);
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

		/// <summary>
		/// Gives the capacity SetAbilityValue would set, without changing any state.
		/// </summary>
		public override double GetFinalAbilityValue(double _val)
		{
			return BoostHelper.CalculateBoostedValue(_val * CapacityFactor, BoostQueryType.AbsorbCapacity, null);
		}
	}
}
