/*
 * Abstract contract for ability components: activation with a callback, setting and scaling the
 * ability value, and crit chance and factor.
 */
using System;

namespace aldetor
{
	public abstract class IAbility : UnityEngine.MonoBehaviour
	{
		public abstract void Activate(Action _callback);
		public abstract void SetAbilityValue(double _val);
		public abstract double GetDefaultCritChance();
		public abstract double GetDefaultCritFactor();
		public abstract void SetCritStats(double _chance, double _factor);
		public abstract double GetFinalAbilityValue(double _val);
	}
}
