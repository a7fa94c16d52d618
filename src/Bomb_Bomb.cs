/*
 * Runs a single-wave bomb ability. Activate shows BombPlane and plays the sibling Animation. After
 * DamageDelay seconds, every current enemy is queued once. Update then applies one queued hit per
 * frame, with an explosion and a random crit roll. The object returns to the pool and fires its
 * completion callback once the wave is done, the queue is empty and the animation has stopped. The
 * pool hooks clear crit overrides and manage the AbilityManager.Reset subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;
using aldetor.util;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Bomb_Bomb : IAbility, IPoolingAware
    {
        private List<Enemy> killQueue = new List<Enemy>();
        public GameObject BombPlane;
        /// <summary>
        /// Seconds after Activate at which every current enemy is queued; there is only one wave.
        /// </summary>
        public float DamageDelay;
        public Prefetchable OnHitExplosion;
        public double BaseCritChance;
        public double BaseCritFactor;
        public double Factor = 1;
        
        /// <summary>
        /// Taken from the same GameObject in Awake; its playing state decides both when BombPlane
        /// hides and when the run ends.
        /// </summary>
        private Animation animationComp;
        private bool active = false;
        private float elapsedTime = 0;
        private bool damageDone = false;       

        private double damage;
        private System.Action completionCallback = null;
        private DamageContext damageContext;

        /// <summary>
        /// -1 means BaseCritChance or BaseCritFactor is used; a value of 0 or more overrides it
        /// until the object is released.
        /// </summary>
        private double overridenCritChance = -1;
        private double overridenCritFactor = -1;

        void Awake()
        {
            BombPlane.SetActive(false);
            animationComp = GetComponent<Animation>();

            damageContext = new DamageContext();
            damageContext.DamageSource = Destructible.DamageReceiverType.Player;
            damageContext.DamageType = WeaponType.Bomb;
        }

        public override void Activate(System.Action _callback)
        {
            killQueue = new List<Enemy>();
            // Shown for the run and hidden again once the animation stops or the object is
            // released.
            BombPlane.SetActive(true);
            animationComp.Play();
            active = true;
            damageDone = false;
            elapsedTime = 0;
            completionCallback = _callback;

            damageContext.UpdateRNG();
        }

        public override void SetAbilityValue(double _val)
        {
            // Example: _val 200 with Factor 2 boosts 400 under BombDamage; the result is stored
            // for every hit.
            damage = BoostHelper.CalculateBoostedValue(_val * Factor, BoostQueryType.BombDamage);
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
        /// With chance 0.2 and factor 1.0, a roll at or below 0.2 returns 2.0 (double damage),
        /// otherwise 1.0.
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

            // One enemy is hit per frame, taken from the front of the queue.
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

            // Only rotation is pinned; position stays wherever the pool placed the object.
            transform.rotation = Quaternion.identity;

            if (active)
            {

                if (!damageDone)
                {
                    elapsedTime += TimeManager.DeltaTime;
                    if (elapsedTime >= DamageDelay)
                    {
                        List<Enemy> enemies = EnemyManager.Instance.GetAll();
                        for (int i = 0; i < enemies.Count; i++)
                        {
                            if (!killQueue.Contains(enemies[i]))
                            {
                                killQueue.Add(enemies[i]);
                            }
                        }
                        // Ends the damage phase after this one wave, so enemies that appear later
                        // are not queued.
                        damageDone = true;
                    }
                }

                if (!animationComp.isPlaying)
                {
                    BombPlane.SetActive(false);
                }
            }

            // The callback is taken from the field before release, so it runs once, after the
            // object is back in the pool.
            if (active && damageDone && killQueue.Count == 0 && !animationComp.isPlaying)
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

        private void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        /// <summary>
        /// Clears crit overrides and the Reset subscription, and hides BombPlane before the
        /// instance is reused.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            overridenCritChance = -1;
            overridenCritFactor = -1;

            AbilityManager.Instance.Reset -= onAbilityReset;
            BombPlane.SetActive(false);
        }

        public void Reset()
        {
            active = false;
            elapsedTime = 0;
            damageDone = false;
            completionCallback = null;

            // While in use, an AbilityManager.Reset sends the object back to the pool.
            AbilityManager.Instance.Reset += onAbilityReset;
        }

        private void onAbilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        /// <summary>
        /// Returns the boosted value without changing the stored damage.
        /// </summary>
        public override double GetFinalAbilityValue(double _val)
        {
            return BoostHelper.CalculateBoostedValue(_val * Factor, BoostQueryType.BombDamage);
        }
    }
}
