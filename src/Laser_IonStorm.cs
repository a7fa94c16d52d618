/*
 * Pooled ability that fires every ray in lasers for Duration seconds. It then switches them off
 * and, once no ray reports BeamActive, releases itself and calls the callback given to Activate.
 * Boosted damage and crit values are worked out here and pushed to every ray. Between Reset and
 * release it listens to AbilityManager's Reset event and releases itself when that fires.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Laser_IonStorm : IAbility, IPoolingAware
    {
        public enum State
        {
            Disabled,
            Active,
            PendingShutDown
        }

        public float Duration;
        public double DPSFactor = 1;
        public double BaseCritChance;
        public double BaseCritFactor;

        private State state;

        private float timeElapsed;

        private Action completionCallback;

        /// <summary>
        /// -1 means no override, so updateCritStats uses BaseCritChance and BaseCritFactor.
        /// onObjectReleased puts both back to -1, so each pool use starts from the base values.
        /// </summary>
        private double overridenCritChance = -1;
        private double overridenCritFactor = -1;

        public List<IonStormLaserRay> lasers = new List<IonStormLaserRay>();
        
        void Update()
        {
            if (state == State.Active)
            {
                // Counts down from Duration with Unity's Time.deltaTime. With Duration 5,
                // Deactivate runs on the first frame the remaining time goes below zero, not when
                // it is exactly zero.
                timeElapsed -= Time.deltaTime;

                if (timeElapsed < 0)
                {
                    Deactivate();
                }
            }

            if (state == State.PendingShutDown)
            {
                bool anyBeamActive = false;
                
                for (int i = 0; i < lasers.Count; i++)
                {
                    if (lasers[i].BeamActive)
                    {
                        anyBeamActive = true;
                        break;
                    }
                }
                
                if (!anyBeamActive)
                {
                    state = State.Disabled;
                
                    // Copied and cleared before release so the pooled object keeps no old
                    // callback; the caller is told only after release.
                    var  callback = completionCallback;
                    completionCallback = null;

                    PooledObjectManager.Instance.ReleaseObject(gameObject);
                    
                    callback?.Invoke();
                }
            }
        }
        
        public override void Activate(Action _callback)
        {
            timeElapsed = Duration;
            for (int i = 0; i < lasers.Count; i++)
            {
                lasers[i].Activate();
            }

            state = State.Active;
            completionCallback = _callback;
        }

        void Deactivate()
        {
            for (int i = 0; i < lasers.Count; i++)
            {
                lasers[i].Deactivate();
            }

            state = State.PendingShutDown;
        }

        private void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            overridenCritChance = -1;
            overridenCritFactor = -1;
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        public void Reset()
        {

            state = State.Disabled;
            // Paired with the removals in onObjectReleased and OnDestroy, so one handler is
            // attached per pool use.
            AbilityManager.Instance.Reset += onAbilityReset;
        }

        private void onAbilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        public override void SetAbilityValue(double _val)
        {
            // The value is scaled by DPSFactor and then by the IonStormDamage boost.
            // GetFinalAbilityValue uses the same formula without touching the rays.
            var boostedVal = BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.IonStormDamage);
            
            for (int i = 0; i < lasers.Count; i++)
            {
                lasers[i].SetDamage(boostedVal);
            }
            
            // Pushed again here so the rays get base or override crit values even if SetCritStats
            // is never called.
            updateCritStats();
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

            updateCritStats();
        }

        void updateCritStats()
        {
            var chance = BaseCritChance;
            // An override counts only at zero or above. Base 0.1 with SetCritStats(0.25, 2) gives
            // 0.25 and 2, while a later SetCritStats(-1, -1) falls back to base.
            if (overridenCritChance >= 0d)
            {
                chance = overridenCritChance;
            }
            var factor = BaseCritFactor;
            if (overridenCritFactor >= 0d)
            {
                factor = overridenCritFactor;
            }
                
            for (int i = 0; i < lasers.Count; i++)
            {
                lasers[i].SetCritStats(chance, factor);
            }
        }
        
        public override double GetFinalAbilityValue(double _val)
        {
            return BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.IonStormDamage);
        }
    }
}
