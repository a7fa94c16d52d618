using aldetor;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Holds who dealt a hit, with which weapon type, and one random roll shared by all checks on
    /// the same context.
    /// </summary>
    public class DamageContext
    {
        public WeaponType DamageType;

        // who dealt damage
        public Destructible.DamageReceiverType DamageSource;

        // value between 0 and 1.
        float rng_val;

        /// <summary>
        /// Updates the RNG. Make sure to call for each damage attack.
        /// </summary>
        public void UpdateRNG() {
            rng_val = Random.value;
        }

        /// <summary>
        /// Returns true, if the current RNG value (in the range [0..1])
        /// is less or equal the given value.
        /// Will return false otherwise.
        /// 
        /// to get a 100% chance it would suffice to call
        /// CheckRNG(1)
        /// </summary>
        public bool CheckRNG(float _val) {
            return rng_val <= _val;
        }

        /// <summary>
        /// Copy of context for simultaneous use.
        /// </summary>
        public DamageContext Clone()
        {
            // The roll is copied, so a projectile's checks keep its launch roll even after the
            // source calls UpdateRNG again.
            return new DamageContext() { DamageType = DamageType, DamageSource = DamageSource, rng_val = rng_val };
        }
    }
}
