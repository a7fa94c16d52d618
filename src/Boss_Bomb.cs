/*
 * Spawns a pooled bomb visualization when the weapon is activated, and damages the player ship
 * each time that visualization raises its Damage event. ActivateWeapon tags a damage context with
 * the owner's elite-boss status and a fresh random roll. It then subscribes onBombDamage and
 * onVisualEnded to the visualization, and onVisualEnded detaches both handlers and drops the
 * reference. SetDamage and SetDPS both store their value unchanged, and Factor scales it on every
 * hit. Speed, target, crit, boost and deactivation calls have no effect.
 */
using aldetor;
using UnityEngine;

namespace aldetor
{
    public class Boss_Bomb : Weapon
    {
        public Prefetchable Visualization;
        public Prefetchable OnHitExplosion;
        /// <summary>
        /// Multiplies the stored damage on every hit: with damage 2 and Factor 30, the player takes
        /// 60 per Damage event.
        /// </summary>
        public double Factor = 30;

        double damage;
        BombVisualization bombVisual;
        DamageContext damageContext;

        void Awake()
        {
            // Created in Awake so ActivateWeapon can fill in the source; the damage type is always
            // Bomb.
            damageContext = new DamageContext();
            damageContext.DamageType = WeaponType.Bomb;
        }

        public override void SetSpeedFactor(double _speedFactor)
        {
        }

        public override void SetDamage(double _damage)
        {
            damage = _damage;
        }
        public override void SetDPS(double _dps)
        {
            // No conversion from a per-second rate: a value of 5 makes each hit 5 * Factor.
            damage = _dps;
        }

        public override void SetTarget(Destructible _target)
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

        public override void SetBoost(bool _val)
        {
        }

        public override void ActivateWeapon()
        {
            Enemy enemy = GetComponentInParent<Enemy>();
            // Recomputed on every activation, so an elite-boss tag holds only while the parent
            // Enemy reports IsEliteBoss.
            damageContext.DamageSource = Destructible.DamageReceiverType.Default;
            if (enemy != null && enemy.IsEliteBoss)
            {
                damageContext.DamageSource = Destructible.DamageReceiverType.EliteBoss;
            }
            // One roll per activation; every hit from this bomb clones the same value.
            damageContext.UpdateRNG();

            // A visualization still running from an earlier activation is detached so it can no
            // longer deal damage through this weapon; it is not released here.
            if(bombVisual != null)
            {
                bombVisual.Damage -= onBombDamage;
                bombVisual.Ended -= onVisualEnded;
            }
            GameObject vis = PooledObjectManager.Instance.GetObject(Visualization, transform.position, Quaternion.identity);
            bombVisual = vis.GetComponent<BombVisualization>();
            bombVisual.Damage += onBombDamage;
            bombVisual.Ended += onVisualEnded;
            bombVisual.Activate();
        }

        void onVisualEnded()
        {
            bombVisual.Damage -= onBombDamage;
            bombVisual.Ended -= onVisualEnded;
            bombVisual = null;
        }

        void onBombDamage()
        {
            // damage player
            if (PlayerShipHelper.PlayerShip != null)
            {
                PlayerShip ship = PlayerShipHelper.PlayerShip;
                // Each hit gets its own cloned context, so later changes to damageContext don't
                // affect damage already dealt.
                ship.Destructible.AddDamage( damage * Factor, damageContext.Clone(), false, false);

                // spawn destruction effect
                if (OnHitExplosion != null)
                {
                    // Spawned at the ship's position, and only when OnHitExplosion is assigned and
                    // a ship exists.
                    GameObject effect = PooledObjectManager.Instance.GetObject(OnHitExplosion, ship.transform.position, Quaternion.identity);
                }
            }
        }

        public override void DeactivateWeapon()
        {
        }
    }
}
