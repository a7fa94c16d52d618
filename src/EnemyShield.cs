/*
 * Absorbs damage up to a capacity set as a fraction of the owner's health and passes any overflow
 * through. UseCapacity spends capacity and raises CapacityUsed, plus CapycityEnded when a hit
 * exhausts it; TestUseCapacity computes the same overflow without spending anything.
 */
using System;
using UnityEngine;

namespace aldetor {

	public class EnemyShield : MonoBehaviour, IShield {

		Action<IShield> capacityUsed;
		public event Action<IShield> CapacityUsed {
			add { capacityUsed += value; }
			remove { capacityUsed -= value; }
		}

		Action capycityEnded;
		public event Action CapycityEnded {
			add { capycityEnded += value; }
			remove { capycityEnded -= value; }
		}

		public Collider ColliderObj;
		public bool HasCapacity;
		public double CapacityFactor;

		double originalCapycity;
		double capacity;

		public void SetCapacityByHealth(double _health) {
			// E.g. health 1000 with CapacityFactor 0.25 gives capacity 250.
			originalCapycity = _health * CapacityFactor;
			capacity = originalCapycity;
		}

		public float CapacityPercentage {
			get {
				return (float) (capacity / originalCapycity);
			}
		}

		public Collider GetCollider() {
			return ColliderObj;
		}

		/// <summary>
		/// Capacity 50 hit by 80 ends at 0 and returns 30. With HasCapacity off, 0 is returned for
		/// any hit.
		/// </summary>
		public double UseCapacity(double _val) {
			if (HasCapacity) {
				if (capacity >= _val) {
					capacity -= _val;
					if (capacityUsed != null) {
						capacityUsed.Invoke(this);
					}
					return 0;
				} else {
					double inflicted = _val - capacity;
					capacity = 0;
					if (capacityUsed != null) {
						capacityUsed.Invoke(this);
					}
					if (capycityEnded != null) {
						capycityEnded.Invoke();
					}
					return inflicted;
				}
			}
			return 0;
		}

		public double TestUseCapacity(double _val) {
			if (HasCapacity) {
				if (capacity >= _val) {
					return 0;
				} else {
					double inflicted = _val - capacity;
					return inflicted;
				}
			}
			return 0;
		}
	}
}
