/*
 * Damage contract: AddDamage carries the reduce and crit flags, while GetAppliedDamage and
 * IsLethalDamage take only an amount.
 */
using UnityEngine;

namespace aldetor
{
    public interface IDamageable
    {
        void AddDamage(double _damage, DamageContext _damageContext, bool _reduceFutureDamage, bool _isCrit);
        double GetAppliedDamage(double _damage, DamageContext _damageContext);

        bool IsLethalDamage(double _damage);
    }
}
