/*
 * Pooled ability that spins a set of Drone components, each lasering random enemies, for LifeTime
 * seconds. Activate starts every drone and an easing that slides RotationTransform along its local
 * Z axis. Each Update then advances the easing and the spin. Once LifeTime passes, it spawns a
 * random explosion at each drone, releases itself and calls the callback. DPS and crit values are
 * kept here and pushed to every drone. Between Reset and release it releases itself when
 * AbilityManager's Reset event fires.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Laser_LaserDrones : IAbility, IPoolingAware
    {
        public enum State
        {
            None,
            FadeIn,
            Laser,
            FadeOut
        }

        public double DPSFactor = 1;
        public double BaseCritChance;
        public double BaseCritFactor;

        public UnityEngine.Transform RotationTransform;
        public float RotationSpeed;
        public float LifeTime = 10.0f;
        
        public List<Drone> Drones = new List<Drone>();
        public List<Prefetchable> Explosions = new List<Prefetchable>();

        private double overridenCritChance = -1;
        private double overridenCritFactor = -1;
        /// <summary>
        /// Kept so that SetCritStats can push it to the drones again together with the crit values.
        /// </summary>
        private double damagePerSecond = 0.0;
        private float timeElapsed;
        private Action completionCallback;
        
        private State state = State.None;
        ValueEasing DroneEasing;

        public override void Activate(Action _callback)
        {
            state = State.FadeIn;
            // Eases from -20 to 8 with BackOut, so the drones overshoot slightly before settling.
            // A new easing is made on each activation and cleared on release.
            DroneEasing = new ValueEasing(-20.0f, 8.0f, 2.0f, SplineEasing.BackOut);
            completionCallback = _callback;
            
            for (int i = 0; i < Drones.Count; i++)
            {
                Drones[i].Activate();
            }
        }

        public override void SetAbilityValue(double _val)
        {
            var boostedVal = BoostHelper.CalculateBoostedValue(_val * DPSFactor, 
                BoostQueryType.LaserAbilityDamage);

            damagePerSecond = boostedVal;
            updateDamage();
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

            updateDamage();
        }

        void updateDamage()
        {
            var chance = BaseCritChance;
            if (overridenCritChance >= 0d)
            {
                chance = overridenCritChance;
            }
            var factor = BaseCritFactor;
            if (overridenCritFactor >= 0d)
            {
                factor = overridenCritFactor;
            }
            
            // Every drone receives the same DPS and the same crit chance and factor.
            for (int i = 0; i < Drones.Count; i++)
            {
                Drones[i].SetDPS(damagePerSecond);
                Drones[i].SetCritStats(chance, factor);
            }
        }

        void Update()
        {
            timeElapsed += TimeManager.DeltaTime;

            if (DroneEasing != null)
            {
                DroneEasing.Increase(TimeManager.DeltaTime);
                RotationTransform.localPosition = new Vector3(0, 0, DroneEasing.Current);
            }

            // Euler angles are in degrees, so with RotationSpeed 90 the ring is at 180 degrees
            // after 2 s. timeElapsed is reset only in Reset.
            RotationTransform.rotation = Quaternion.Euler(0.0f, 0.0f, timeElapsed * RotationSpeed);
            
            // Pins this object to the world origin every frame, whatever its parent does.
            transform.position = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            // The non-null callback check makes this run once per Activate. Without an Activate
            // call, the ability never expires on its own.
            if (timeElapsed >= LifeTime && completionCallback != null)
            {
                for (int i = 0; i < Drones.Count; i++)
                {
                    PooledObjectManager.Instance.GetObject(Explosions[UnityEngine.Random.Range(0, Explosions.Count)],
                        Drones[i].transform.position, Quaternion.identity);
                }

                PooledObjectManager.Instance.ReleaseObject(gameObject);
                
                var callback = completionCallback;
                completionCallback = null;
                callback();
            }
        }

        private void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onabilityReset;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            overridenCritChance = -1;
            overridenCritFactor = -1;

            DroneEasing = null;
            state = State.None;

            AbilityManager.Instance.Reset -= onabilityReset;
            
            // A release notice for a different object also releases this one. For its own release,
            // it only clears its state.
            if (_releasedObject != gameObject)
            {
                PooledObjectManager.Instance.ReleaseObject(gameObject);
            }
        }

        public void Reset()
        {
            timeElapsed = 0.0f;
            completionCallback = null;

            AbilityManager.Instance.Reset += onabilityReset;
            
        }

        private void onabilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        public override double GetFinalAbilityValue(double _val)
        {
            return BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.LaserAbilityDamage);
        }
    }
}
