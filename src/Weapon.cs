/*
 * Abstract MonoBehaviour base defining the weapon operations that callers such as WeaponAggregator
 * and abilities use: setting damage, DPS, speed, target, crit and boost, and switching the weapon
 * on and off without knowing its concrete type.
 */
using UnityEngine;
using aldetor;

namespace aldetor
{
    /// <summary>
    /// Interface for all weapons (used for the nifty player ship distribution)
    /// </summary>
    public abstract class Weapon : MonoBehaviour 
    {
    	public bool IgnoreInitialActivate = false;

        public string Identifier;
    	public abstract void SetSpeedFactor(double _speedFactor);
    	public abstract void SetDamage(double _damage);
    	public abstract void SetDPS(double _dps);
        public abstract void SetTarget(Destructible _target);

        public abstract double GetDefaultCritChance();
        public abstract double GetDefaultCritFactor();
        public abstract void SetCritStats(double _chance, double _factor);

        public abstract void SetBoost(bool _val);

    	public abstract void ActivateWeapon();
    	public abstract void DeactivateWeapon();
    }
}
