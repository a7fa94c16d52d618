/*
 * Runs a timed damage ability that hits every enemy in one or more waves. Activate starts the
 * animation and particles. Update then counts time against the DamageDelay list, and each time it
 * passes an entry, it queues every enemy from EnemyManager. It also applies one queued hit per
 * frame, with an explosion and a random crit roll. When all waves have fired, the queue is empty
 * and the particles have stopped, the object returns itself to the pool and invokes the completion
 * callback. Reset and onObjectReleased set up and tear down the per-use state and the
 * AbilityManager.Reset subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;
using aldetor.util;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Bomb_Apocalypse : IAbility, IPoolingAware
    {
        /// <summary>
        /// Compared against UnityEngine.Random.value, so 0.25 crits about one hit in four; used
        /// unless SetCritStats supplied a non-negative override.
        /// </summary>
        public double BaseCritChance;
        public double BaseCritFactor;
        public Animation Animation;
        /// <summary>
        /// Times in seconds since Activate, read in order; passing each one enqueues every enemy.
        /// Must hold at least one entry while active, since Update indexes it from damageIdx 0.
        /// </summary>
        public List<float> DamageDelay;
        public Prefetchable OnHitExplosion;
        public float DamageFactor = 1;

        /// <summary>
        /// Enemies awaiting a hit; Update takes one per frame from the front.
        /// </summary>
        private List<Enemy> killQueue = new List<Enemy>();
        private bool active = false;
        private float elapsedTime = 0;
        private bool damageDone = false;
        private double damage;
        private System.Action completionCallback = null;
        private int damageIdx = 0;
        private DamageContext damageContext;

        public List<ParticleSystem> Particles = new List<ParticleSystem>();

        /// <summary>
        /// -1 means no override; any value of 0 or more replaces the base value in getCritFactor.
        /// Both return to -1 on release.
        /// </summary>
        private double overridenCritChance = -1;
        private double overridenCritFactor = -1;

        private void Awake()
        {
            cleanParticles();

            damageContext = new DamageContext();
            damageContext.DamageSource = Destructible.DamageReceiverType.Player;
            damageContext.DamageType = WeaponType.Laser;
        }

        public override void Activate(System.Action _callback)
        {
            // A new list drops any enemies left over from an earlier activation.
            killQueue = new List<Enemy>();
            Animation.Play();
            for (int i = 0; i < Particles.Count; i++)
            {
                Particles[i].Play();
            }
            active = true;
            damageDone = false;
            elapsedTime = 0;
            completionCallback = _callback;
            damageIdx = 0;

            damageContext.UpdateRNG();
        }

        public override void SetAbilityValue(double _val)
        {
            // Example: _val 200 with DamageFactor 1.5 sends 300 to BoostHelper under BombDamage;
            // the result is stored and used for every later hit.
            damage = BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.BombDamage);
        }

        public override double GetDefaultCritChance()
        {
            return BaseCritChance;
        }

        public override double GetDefaultCritFactor()
        {
            return BaseCritFactor;
        }

        public override void SetCritStats(double _chance, double _factor)
        {
            overridenCritChance = _chance;
            overridenCritFactor = _factor;
        }

        /// <summary>
        /// Returns the damage multiplier for one hit: with chance 0.1 and factor 0.5, a roll at or
        /// under 0.1 gives 1.5, otherwise 1.0.
        /// </summary>
        private double getCritFactor()
        {
            double CritChance = BaseCritChance;
            if (overridenCritChance >= 0)
            {
                CritChance = overridenCritChance;
            }

            if (UnityEngine.Random.value <= CritChance)
            {
                double CritFactor = BaseCritFactor;
                if (overridenCritFactor >= 0)
                {
                    CritFactor = overridenCritFactor;
                }
                return 1.0 + CritFactor;
            }

            return 1.0;
        }

        void Update()
        {

            // Only one queued enemy is hit per frame, spreading explosions across frames; the last
            // AddDamage argument marks the hit as critical when the multiplier exceeds 1.
            if (killQueue.Count > 0)
            {
                Enemy enemy = killQueue[0];
                killQueue.RemoveAt(0);

                if (OnHitExplosion != null)
                {
                    PooledObjectManager.Instance.GetObject(OnHitExplosion, enemy.Position, Quaternion.identity);
                }

                double critFactor = getCritFactor();

                enemy.Destructible.AddDamage(damage * critFactor, damageContext.Clone(), false, critFactor > 1.0);
            }

            // Pins the object to identity rotation and (0, -5, 0) every frame, whatever pose it
            // was spawned with.
            transform.rotation = Quaternion.identity;
            transform.position = new Vector3(0, -5f, 0);

            if (active)
            {

                if (!damageDone)
                {
                    // elapsedTime is not reset between entries, so DamageDelay values are offsets
                    // from activation; with [0.5, 1.2] waves land at 0.5 s and 1.2 s, and at most
                    // one wave fires per frame.
                    elapsedTime += TimeManager.DeltaTime;
                    if (elapsedTime >= DamageDelay[damageIdx])
                    {
                        List<Enemy> enemies = EnemyManager.Instance.GetAll();
                        for (int i = 0; i < enemies.Count; i++)
                        {
                            // Skips enemies still queued from an earlier wave, so no enemy is
                            // queued twice.
                            if (!killQueue.Contains(enemies[i]))
                            {
                                killQueue.Add(enemies[i]);
                            }
                        }
                        damageIdx++;
                        if (damageIdx >= DamageDelay.Count)
                        {
                            damageDone = true;
                        }
                    }
                }

                // Stops the animation and clears the particles once none is playing.
                if (!particlesPlaying())
                {
                    cleanParticles();
                }
            }

            // The callback is taken out of the field before release, so it runs once, after the
            // object is back in the pool.
            if (active && damageDone && killQueue.Count == 0 && !particlesPlaying())
            {
                active = false;
                System.Action callback = completionCallback;
                completionCallback = null;

                PooledObjectManager.Instance.ReleaseObject(gameObject);

                if (callback != null)
                {
                    callback();
                }
            }
        }


        private bool particlesPlaying()
        {
            for (int i = 0; i < Particles.Count; i++)
            {
                if (Particles[i].isPlaying)
                {
                    return true;
                }
            }
            return false;
        }

        private void cleanParticles()
        {
            Animation.Stop();
            for (int i = 0; i < Particles.Count; i++)
            {
                Particles[i].Stop();
                Particles[i].Clear();
            }
        }

        private void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onabilityReset;
        }

        /// <summary>
        /// Clears crit overrides, the Reset subscription and the effects so a reused instance
        /// starts without them.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            overridenCritChance = -1;
            overridenCritFactor = -1;

            AbilityManager.Instance.Reset -= onabilityReset;
            cleanParticles();
        }

        /// <summary>
        /// Clears run state and subscribes to AbilityManager.Reset, which sends the object back to
        /// the pool if abilities are reset mid-run.
        /// </summary>
        public void Reset()
        {
            active = false;
            elapsedTime = 0;
            damageDone = false;
            completionCallback = null;

            AbilityManager.Instance.Reset += onabilityReset;
        }

        private void onabilityReset() {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        /// <summary>
        /// Same formula as SetAbilityValue, but only returns the value and leaves the stored damage
        /// unchanged.
        /// </summary>
        public override double GetFinalAbilityValue(double _val)
        {
            return BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.BombDamage);
        }
    }
}
