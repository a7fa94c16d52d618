/*
 * A pooled player shield lasts for a boosted duration instead of a damage amount. UseCapacity and
 * TestUseCapacity always return 0 overflow, so no hit passes through while it is active. Update
 * advances a timer, and when the duration runs out it runs the completion callback, raises
 * CapacityUsed and releases itself to the pool. Reset and onObjectReleased attach it to and detach
 * it from the ship and the shield UI, as the capacity shields do.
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
	public class PlayerTimeShield : IAbility, IShield, IPoolingAware 
	{
		public Vector3 Offset;
		public Collider ColliderObj;
		public float Time;
		private float timeElapsed;
		private double capacityTime;
		private System.Action completionCallback;

		public event System.Action<IShield> CapacityUsed;

		public float CapacityPercentage
		{
			get 
			{
				// Fraction of time left: with a 5-second duration and 2 seconds elapsed, this
				// gives 0.6.
				return 1.0f - timeElapsed / (float)capacityTime;
			}
		}

		public Collider GetCollider()
		{
			return ColliderObj;
		}

		public void SetCapacityByHealth (double _health)
		{
		}

		public double Capacity {get; private set;}
		
		/// <summary>
		/// Returns 0 overflow for any hit, so the whole hit is absorbed and nothing is deducted.
		/// </summary>
		public double UseCapacity(double _val)
		{
			return 0;
		}
		
		public double TestUseCapacity(double _val)
		{
			return 0;
		}

		private void Update()
		{
			transform.localPosition = Offset;
			transform.rotation = Quaternion.identity;

			// capacityTime starts at 0 until SetAbilityValue runs, so without that call the shield
			// expires on its first Update.
			timeElapsed += TimeManager.DeltaTime;
			if (timeElapsed >= capacityTime)
			{
				// Unlike the capacity shields, the callback runs before the CapacityUsed event,
				// and the release comes last.
				var callback = completionCallback;
				completionCallback = null;
				if (callback != null)
				{
					callback();
				}

				if (CapacityUsed != null)
				{
					CapacityUsed(this);
				}
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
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

		public void Reset()
		{
			// The timer is cleared on reuse so a pooled instance does not inherit elapsed time.
			timeElapsed = 0;
			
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
		}

		private void onAbilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}
		
		public override void Activate(System.Action _callback)
		{
			// The timer restarts here, so time between Reset and Activate does not count toward
			// the duration.
			timeElapsed = 0;
			completionCallback = _callback;
		}
		
		public override void SetAbilityValue(double _val)
		{
			// _val is ignored; the duration is the Time field boosted by the deflect-duration
			// query.
			capacityTime = BoostHelper.CalculateBoostedValue(Time, BoostQueryType.DeflectDuration, null);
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
			return BoostHelper.CalculateBoostedValue(Time, BoostQueryType.DeflectDuration, null);
		}
	}
}
