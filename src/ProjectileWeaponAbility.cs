/*
 * Wraps a ProjectileWeapon as a pooled ability. Activate fires the weapon and reports completion
 * once through the supplied callback. Values passed in are scaled by DPSFactor and, for objects on
 * the Player layer, by a boost chosen from the weapon type. Reset attaches the object to the
 * player ship and subscribes to AbilityManager.Reset, which sends the object back to the pool;
 * release and destruction unsubscribe again. Update pins the local pose to zero every frame so the
 * ability follows its parent.
 */
using aldetor;
using aldetor.config;
using UnityEngine;
using aldetor.debug;
using System;

namespace aldetor
{
    public class ProjectileWeaponAbility : IAbility, IPoolingAware
    {
        public ProjectileWeapon Weapon;
        public double DPSFactor = 1.0;
        public WeaponType Type;

        Action completionCallback;
        bool isPlayerWeapon;


        void Awake()
        {
            // The layer is read once in Awake, so moving the object to another layer later does
            // not change whether boosts apply.
            this.isPlayerWeapon = (gameObject.layer == LayerMask.NameToLayer("Player"));
        }

        public override void Activate(Action _callback)
        {
            this.completionCallback = _callback;
            Weapon.StateMachineCompleted += this.onWeaponCompleted;
            Weapon.ActivateWeapon();
        }

        void onWeaponCompleted()
        {
            // Unsubscribing and clearing the callback before invoking it means each Activate
            // reports completion once, even if the weapon completes again.
            Weapon.StateMachineCompleted -= this.onWeaponCompleted;
            Action c = this.completionCallback;
            this.completionCallback = null;
            if (c != null)
            {
                c();
            }
        }

        public override void SetAbilityValue(double _val)
        {
            double boostedVal = this.GetFinalAbilityValue(_val);
            this.Weapon.SetDPS(boostedVal);
        }

        public override double GetDefaultCritChance()
        {
            return this.Weapon.GetDefaultCritChance();
        }

        public override double GetDefaultCritFactor()
        {
            return this.Weapon.GetDefaultCritFactor();
        }

        public override void SetCritStats(double _chance, double _factor)
        {
            this.Weapon.SetCritStats(_chance, _factor);
        }

        void OnDestroy()
        {
            AbilityManager.Instance.Reset -= this.onAbilityReset;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            AbilityManager.Instance.Reset -= this.onAbilityReset;

            // When the pool reports the release of a different object, this ability's own object
            // is released as well; when it is this object, no further release call is made.
            if (_releasedObject != this.gameObject)
            {
            	PooledObjectManager.Instance.ReleaseObject (this.gameObject);
            }
        }

        public void Reset()
        {
            if (PlayerShipHelper.PlayerShip != null)
            {
                PlayerShip ship = PlayerShipHelper.PlayerShip;
                transform.SetParent(ship.transform, false);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }

            AbilityManager.Instance.Reset += this.onAbilityReset;
        }

        void onAbilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(this.gameObject);
        }

        void Update()
        {
            // keep pos
            this.transform.localPosition = Vector3.zero;
            this.transform.localRotation = Quaternion.identity;
        }


        public override double GetFinalAbilityValue(double _val)
        {
            BoostQueryType boostType = BoostQueryType.ProjectileAbilityDamage;
            bool shallBoost = false;
            if (this.Type == WeaponType.Bomb)
            {
                shallBoost = true;
                boostType = BoostQueryType.BombDamage;
            }
            else if (this.Type == WeaponType.Projectile)
            {
                shallBoost = true;
                boostType = BoostQueryType.ProjectileAbilityDamage;
            }
            else if (this.Type == WeaponType.Laser)
            {
                shallBoost = true;
                boostType = BoostQueryType.LaserAbilityDamage;
            }

            // Non-player weapons get only the factor: _val 100 with DPSFactor 1.5 yields 150.
            // Player weapons pass that 150 to BoostHelper with the type's boost query.
            double boostedVal = (_val * this.DPSFactor);
            if (this.isPlayerWeapon)
            {
                boostedVal = BoostHelper.CalculateBoostedValue(_val * this.DPSFactor, boostType, null);
            }

            return boostedVal;
        }
    }
}
