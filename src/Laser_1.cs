/*
 * Timed ability that switches on every ray in LaserRays, keeps them pinned to the player ship's
 * origin, and switches them off after Duration. It then waits until no ray reports BeamActive
 * before returning itself to the pool and calling the callback given to Activate. Crit stats are
 * ignored, the crit defaults are 0 and GetFinalAbilityValue returns 0.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Laser_1 : IAbility, IPoolingAware
    {
        public enum State
        {
            Disabled,
            Active,
            PendingShutDown
        }

        public float Duration;
        public double DamageFactor;
        
        private float timeElapsed;
        private State state;

        private Action completionCallback;
        
        public List<IonStormLaserRay> LaserRays = new List<IonStormLaserRay>();

        public override void Activate(Action _callback)
        {
            for (int i = 0; i < LaserRays.Count; i++)
            {
                LaserRays[i].Activate();
            }

            timeElapsed = 0f;
            state = State.Active;
            completionCallback = _callback;
        }

        public override void SetAbilityValue(double _val)
        {
            for (int i = 0; i < LaserRays.Count; i++)
            {
                // Every ray gets the same damage; for example, value 100 with DamageFactor 0.5
                // gives 50 per ray.
                LaserRays[i].SetDamage(_val * DamageFactor);
            }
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

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
            if (PlayerShipHelper.PlayerShip != null)
            {
                var shipT = PlayerShipHelper.PlayerShip;
                // Parented with worldPositionStays false and then zeroed, so the rays start at the
                // ship's origin. timeElapsed is reset only by Activate.
                transform.SetParent(shipT.transform, false);
                transform.localPosition = Vector3.zero;
                transform.rotation = Quaternion.identity;
            }
            
            state = State.Disabled;
        }

        void Update()
        {
            transform.localPosition = Vector3.zero;
            // Sets world rotation, not local, so the rays keep identity orientation while their
            // position follows the ship.
            transform.rotation = Quaternion.identity;
            
            if (state == State.Active)
            {
                timeElapsed += TimeManager.DeltaTime;

                // With Duration 3 this triggers on the first frame the summed DeltaTime reaches 3.
                // The check below can then release in that same frame.
                if (timeElapsed >= Duration)
                {
                    state = State.PendingShutDown;
                    for (int i = 0; i < LaserRays.Count; i++)
                    {
                        LaserRays[i].Deactivate();
                    }
                }
            }
            
            if (state == State.PendingShutDown)
            {
                bool anyBeamActive = false;
                
                for (int i = 0; i < LaserRays.Count; i++)
                {
                    if (LaserRays[i].BeamActive)
                    {
                        anyBeamActive = true;
                        break;
                    }
                }
                
                if (!anyBeamActive)
                {
                    state = State.Disabled;
                
                    // Cleared before release so the pooled object keeps no old callback, and the
                    // caller is told only after release. With an empty LaserRays this happens
                    // right after Duration.
                    var  callback = completionCallback;
                    completionCallback = null;

                    PooledObjectManager.Instance.ReleaseObject(gameObject);
                    
                    callback?.Invoke();
                }
            }
        }

        public override double GetFinalAbilityValue(double _val)
        {
            return 0;
        }
    }
}
