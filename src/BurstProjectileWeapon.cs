/*
 * Fires homing projectiles in bursts. After StartDelay it launches MagazineSize missiles
 * BurstDelay seconds apart, waits the reload time divided by the speed factor, and repeats,
 * raising BurstCompleted after each burst. Update runs this cycle from one shared elapsedTime.
 * launchBullet spawns a pooled projectile with damage, crit, a two-point start path and a target.
 * On the Enemy layer it aims at the player, and each shot must first pass the level context's
 * damage check; otherwise it aims at a set target or the nearest enemy. Reset sets the damage
 * source and may start the weapon inactive.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor;

namespace aldetor
{
    public class BurstProjectileWeapon : Weapon, IPrefetchRequired, IPoolingAware
    {
        public WeaponType DefaultWeaponType = WeaponType.Projectile;

        public bool PlaySound = false;

        AudioSource audioSource;
        public List<AudioClip> Sound = new List<AudioClip>();

        public float BulletSpeed = 10.0f;
        /// <summary>
        /// Projectile will die after this amount of seconds
        /// (in case it hasn't hit anything yet).
        /// </summary>
        public float LifeTime = 5.0f;

        public Prefetchable Projectile;
        public Prefetchable BoostedProjectile;
        public double BaseCritChance = 0;
        // base damage-increase in percent   i.e. set to 1 to multiply damage by 2
        public double BaseCritFactor = 0;
        /// <summary>
        /// A negative value means no override, so getCritFactor falls back to the Base values.
        /// </summary>
        double overridenCritChance = -1;
        double overridenCritFactor = -1;

        /// <summary>
        /// Per-bullet damage until SetDamage or SetDPS replaces it.
        /// </summary>
        double damage = 0.01f;

        DamageContext damageContext;

        /// <summary>
        /// The burst delay. Given in seconds. 
        /// </summary>
        public float BurstDelay = 0.1f;
        /// <summary>
        /// Seconds before the first burst after a reset or forced pause.
        /// </summary>
        public float StartDelay = 0.0f;
        /// <summary>
        /// At 0 or below, no bullet is launched, yet each BurstDelay tick still ends the burst and
        /// raises BurstCompleted.
        /// </summary>
        public int MagazineSize = 5;
        public float ReloadTime = 2;

        public bool TargetPlayer = false;
        public bool SearchNewTargetAllowed = true;

        public List<Vector3> ControlPoints = new List<Vector3>();
        /// <summary>
        /// Cycles through ControlPoints, one per launched bullet.
        /// </summary>
        private int lastControlPointIdx = 0;

        double speedFactor = 1.0f;
        WeaponType weaponType;

        bool active = true;

        bool burstActive = false;
        int firedBullets = 0;
        float elapsedTime = 0.0f;
        /// <summary>
        /// Set once StartDelay has passed; the start phase runs only while this is false.
        /// </summary>
        bool mainStateActive = false;
        /// <summary>
        /// True during reload between bursts.
        /// </summary>
        bool isWaiting = false;

        bool forcedDeactivated = false;
        float forcedDeactivationDuration = 0f;

        /// <summary>
        /// Set in OnEnable from the object's layer; it picks the target rule, the damage check and
        /// which delta time Update uses.
        /// </summary>
        bool targetsPlayer;

        /// <summary>
        /// Preferred target from SetTarget, kept only while it stays targetable.
        /// </summary>
        Destructible nextTarget;

        bool isBoosted;

        public event System.Action<BurstProjectileWeapon> BurstCompleted;

        private float getEffectiveReloadTime()
        {
            // Example: ReloadTime 2 with speed factor 2 gives a 1 s reload.
            return ReloadTime / (float)speedFactor;
        }

        public WeaponType WeaponType { get { return weaponType; } }

        /// <summary>
        /// Leaves active, the forced pause, the target and the control-point index untouched.
        /// </summary>
        private void resetWeapon()
        {
            burstActive = false;
            firedBullets = 0;
            elapsedTime = 0.0f;
            mainStateActive = false;
            isWaiting = false;
        }

        void Awake()
        {
            weaponType = DefaultWeaponType;
            damageContext = new DamageContext();
        }

        void OnEnable()
        {
            targetsPlayer = gameObject.layer == LayerMask.NameToLayer("Enemy");
            resetWeapon();
        }

        public void Shoot()
        {
            // Update fires the burst on its next BurstDelay tick even if the weapon is
            // deactivated, but the reload after it only runs while active.
            burstActive = true;
        }

        public void ForceDeactive(float _seconds)
        {
            forcedDeactivated = true;
            forcedDeactivationDuration = _seconds;
            resetWeapon();
            // The weapon resumes after the pause even if it was deactivated before.
            active = true;
        }

        void launchBullet()
        {
            // Enemy shots are checked against the level's damage allowance and committed before
            // spawning. When neither level context exists, an enemy weapon does not fire.
            if (targetsPlayer)
            {
                if (LevelContext.Instance != null)
                {
                    if (!LevelContext.Instance.IsDamageAllowedForGroup(damage))
                    {
                        return;
                    }
                    LevelContext.Instance.CommitDamage(damage);
                } else if(EventLevelContext.Instance != null) {
                    if (!EventLevelContext.Instance.IsDamageAllowedForGroup(damage))
                    {
                        return;
                    }
                    EventLevelContext.Instance.CommitDamage(damage);
                }
                else
                {
                    return;
                }
            }

            // The boosted prefab replaces the normal one while SetBoost(true) holds.
            Prefetchable projPfb = Projectile;
            if(isBoosted) {
                projPfb = BoostedProjectile;
            }
            GameObject simpleProjGO = PooledObjectManager.Instance.GetObject(projPfb, this.transform.position, Quaternion.identity);
            MissileProjectile simpleProj = simpleProjGO.GetComponent<MissileProjectile>();
            double finalCrit = getCritFactor();
            // Example: damage 10 with crit factor 0.5 on a crit gives 15, flagged as a crit. A
            // crit with factor 0 returns 1 and is not flagged.
            simpleProj.SetDamage(damage * finalCrit, finalCrit > 1.0f);
            simpleProj.SetSpeed(BulletSpeed);
            List<Vector3> path = new List<Vector3>();
            path.Add(transform.position);

            // The second path point defaults to one unit ahead along the weapon's facing. Control
            // points are local offsets rotated by the weapon's rotation.
            Vector3 targetPosition = transform.position + transform.rotation*Vector3.forward;
            if (ControlPoints.Count > 0) {
                targetPosition = transform.position + transform.rotation*ControlPoints[lastControlPointIdx];
            }

            path.Add(targetPosition);
            simpleProj.SetStartPath(path);

            // A fresh roll per bullet, cloned so projectiles in flight don't share one context.
            damageContext.UpdateRNG();
            simpleProj.SetDamageContext(damageContext.Clone());

            // With no player ship, an enemy weapon uses the enemy-search branch below.
            if (targetsPlayer && PlayerShipHelper.PlayerShip != null)
            {
                simpleProj.SetTarget(PlayerShipHelper.PlayerShip.Destructible, false);
            }
            else
            {
                Destructible targetDest = null;
                if (nextTarget != null)
                {
                    if (nextTarget.IsTargetable)
                    {
                        targetDest = nextTarget;
                    }
                    else
                    {
                        // Cleared once untargetable, so later shots fall back to the nearest
                        // enemy.
                        nextTarget = null;
                    }
                }
                if (targetDest == null)
                {
                    Enemy nextEnemy = EnemyManager.Instance.GetNearestEnemy(this.transform.position);
                    if (nextEnemy)
                    {
                        targetDest = nextEnemy.GetComponent<Destructible>();
                    }
                }
                if (targetDest != null)
                {
                    // Registers the projectile's damage on the target as incoming before it lands.
                    targetDest.AddFutureDamage(simpleProj.Damage, damageContext.Clone());
                    simpleProj.SetTarget(targetDest, SearchNewTargetAllowed);
                }
                simpleProj.SetSearchNewTarget(SearchNewTargetAllowed);
            }

            lastControlPointIdx++;
            // Wraps to 0; with an empty list the index stays 0 and is never used.
            if (lastControlPointIdx >= ControlPoints.Count)
            {
                lastControlPointIdx = 0;
            }
        }

        void Update()
        {
            float deltaTime = TimeManager.DeltaTime;
            if (targetsPlayer)
            {
                // Enemy weapons run on the non-player clock, so a slowdown of non-player time also
                // slows their firing.
                deltaTime = TimeManager.NonPlayerDeltaTime;
            }

            // While paused, no timer advances; resetWeapon zeroed elapsedTime, so StartDelay
            // counts from the end of the pause.
            if (forcedDeactivated)
            {
                forcedDeactivationDuration -= deltaTime;
                if (forcedDeactivationDuration <= 0f)
                {
                    forcedDeactivated = false;
                }
                return;
            }

            elapsedTime += deltaTime;
            if (active && !mainStateActive && elapsedTime >= StartDelay)
            {
                // Keeping the overshoot means the first bullet comes BurstDelay after StartDelay,
                // not a whole frame later.
                elapsedTime -= StartDelay;
                mainStateActive = true;
                isWaiting = false;
                firedBullets = 0;
                burstActive = true;
            }

            // Example with BurstDelay 0.1, MagazineSize 5 and ReloadTime 2: bullets leave at +0.1
            // … +0.5 s, the reload ends at +2.5 s, and the next bullet comes at +2.6 s.
            if (active && mainStateActive && isWaiting && elapsedTime >= getEffectiveReloadTime())
            {
                elapsedTime -= getEffectiveReloadTime();
                isWaiting = false;
                burstActive = true;
                firedBullets = 0;
            }

            // At most one bullet per frame; any leftover time carries into the next frame.
            if (burstActive && (elapsedTime >= BurstDelay))
            {
                elapsedTime -= BurstDelay;
                if (MagazineSize > 0)
                {
                    launchBullet();
                    firedBullets++;
                }

                if (firedBullets >= MagazineSize)
                {
                    burstActive = false;
                    firedBullets = 0;
                    isWaiting = true;
                    if (BurstCompleted != null)
                    {
                        BurstCompleted(this);
                    }
                }
            }
        }

        /// <summary>
        /// A chance of 1 always crits, since Random.value never exceeds 1. The returned multiplier
        /// is 1 + factor, so BaseCritFactor 1 doubles damage.
        /// </summary>
        private double getCritFactor()
        {
            double chance = BaseCritChance;
            if (overridenCritChance >= 0)
            {
                chance = overridenCritChance;
            }
            if (Random.value <= chance)
            {
                // good luck :)
                double factor = BaseCritFactor;
                if (overridenCritFactor >= 0)
                {
                    factor = overridenCritFactor;
                }
                return 1f + factor;
            }
            else
            {
                // no crit.
                return 1f;
            }
        }

        public override void SetCritStats(double _chance, double _factor)
        {
            // Passing negative values restores the Base stats.
            overridenCritChance = _chance;
            overridenCritFactor = _factor;
        }

        public override void SetBoost(bool _val)
        {
            isBoosted = _val;
        }

        public override void ActivateWeapon()
        {
            // Calling this on an already active weapon keeps its current timers.
            if (!active)
            {
                resetWeapon();
                active = true;
            }
        }

        public override void DeactivateWeapon()
        {
            // Timers keep running, but start and reload need active, so firing stops once any
            // current burst has been cut off.
            if (active)
            {
                active = false;
                burstActive = false;
            }
        }

        public PrefetchInfo[] RequiredPrefetchables
        {
            get
            {
                // Prefetches 30 magazines of each prefab.
                return new PrefetchInfo[] {
                    new PrefetchInfo() { Prefab = Projectile, Count = MagazineSize * 30 },
                    new PrefetchInfo(){ Prefab = BoostedProjectile, Count = MagazineSize*30}
                };
            }
        }

    	public override void SetSpeedFactor (double _speedFactor)
    	{
            speedFactor = _speedFactor;
    	}

        public override void SetDamage (double _damage)
        {
            damage = _damage;
        }
        public override void SetDPS(double _dps)
        {
            // dps = damage * (magazinesize / (reloadTime + magazineSize * burstdelay))
            float timeToFire = ReloadTime + MagazineSize * BurstDelay;
            int bulletsToFire = MagazineSize;
            float bulletsPerSecond = bulletsToFire / timeToFire;
            double dmgPerBullet = _dps / bulletsPerSecond;
            // Example: ReloadTime 2, MagazineSize 5 and BurstDelay 0.1 give 2.5 s per cycle and 2
            // bullets/s, so 10 DPS becomes 5 per bullet. The speed factor and StartDelay are not
            // taken into account.
            damage = dmgPerBullet;
        }

        public override void SetTarget(Destructible _target)
        {
            nextTarget = _target;
        }

        public override double GetDefaultCritChance()
        {
            return BaseCritChance;
        }
        public override double GetDefaultCritFactor()
        {
            return BaseCritFactor;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            // Clears the speed and crit overrides so a pooled weapon starts from its base stats.
            speedFactor = 1.0f;
            overridenCritChance = -1;
            overridenCritFactor = -1;
        }

        public void Reset()
        {
            // The source becomes Player on the Player layer, EliteBoss under an elite-boss Enemy,
            // and Default otherwise.
            damageContext.DamageType = WeaponType;
            damageContext.DamageSource = Destructible.DamageReceiverType.Default;
            if(gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                damageContext.DamageSource = Destructible.DamageReceiverType.Player;
            } else
            {
                Enemy enemy = GetComponentInParent<Enemy>();
                if(enemy != null && enemy.IsEliteBoss)
                {
                    damageContext.DamageSource = Destructible.DamageReceiverType.EliteBoss;
                }
            }
            if(!string.IsNullOrEmpty(Identifier))
            {
                // A weapon with an Identifier starts inactive and stays that way until
                // ActivateWeapon.
                active = false;
            }
            isBoosted = false;
            resetWeapon();
        }
    }
}
