/*
 * Shield contract with a collider, a capacity set from health, UseCapacity and TestUseCapacity on
 * double amounts, and a CapacityUsed event.
 */
using System;
using UnityEngine;

namespace aldetor
{
	public interface IShield {
        event Action<IShield> CapacityUsed;

        Collider GetCollider();

        void SetCapacityByHealth(double _health);
		
		float CapacityPercentage {
			get;
		}

		double UseCapacity( double _val );

        double TestUseCapacity(double _val);
	}
}
