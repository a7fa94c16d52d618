/*
 * An ability whose activation resets cooldowns through AbilityManager and reports completion at
 * once; it has no value or crit stats and returns zero from each getter. Update keeps the object
 * at the player ship's world position, when a ship exists, with identity local rotation.
 */
using aldetor;
using aldetor.config;
using aldetor.debug;
using UnityEngine;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Reboot : IAbility, IPoolingAware
    {
        public override void Activate(System.Action _callback)
        {
            AbilityManager.Instance.ResetCooldowns();
            // The callback runs synchronously right after the reset, so completion is reported
            // before Activate returns.
            _callback();
        }

        public override void SetAbilityValue(double _val)
        {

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
            return 0;
        }

        void Update ()
        {
            PlayerShip ship = PlayerShipHelper.PlayerShip;
            if (ship != null)
            {
                transform.position = ship.transform.position;
            }
            transform.localRotation = Quaternion.identity;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
        }
    }
}
