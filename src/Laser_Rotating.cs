/*
 * Timed ability whose ray set turns about the Y axis. It switches on every ray in LaserRays, sits
 * at the player ship's origin, and spins at RotationSpeed degrees per second. After Duration it
 * switches the rays off and waits until none reports BeamActive. It then returns itself to the
 * pool and calls the callback from Activate. Crit stats are ignored and GetFinalAbilityValue
 * returns 0.
 */
using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class Laser_Rotating : IAbility, IPoolingAware
    {
        public enum State
        {
            Disabled,
            Active,
            PendingShutDown
        }

        public float Duration;
        public double DamageFactor;
        public float RotationSpeed;
        
        private float timeElapsed;
        private float rotationTimer;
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
                // Every ray gets the same damage; for example, value 200 with DamageFactor 0.25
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
                transform.SetParent(shipT.transform, false);
                transform.localPosition = Vector3.zero;
                transform.rotation = Quaternion.identity;
            }

            state = State.Disabled;
            // The spin clock restarts only here, so every pool use begins at the same angle.
            // Activate resets timeElapsed but not this clock.
            rotationTimer = 0.0f;
        }

        void Update()
        {
            rotationTimer += TimeManager.DeltaTime;
            transform.localPosition = Vector3.zero;
            // World rotation is rebuilt from the clock each frame, ignoring the ship's own
            // rotation; RotationSpeed 45 gives 90 degrees after 2 s. It keeps turning in every
            // state, including Disabled.
            transform.rotation = Quaternion.Euler(0.0f, rotationTimer * RotationSpeed, 0.0f);
            
            if (state == State.Active)
            {
                timeElapsed += TimeManager.DeltaTime;

                // The PendingShutDown check below can release in the same frame if no ray still
                // reports BeamActive.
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
                
                    // Cleared before release so no old callback stays on the pooled object, and
                    // the caller is told only after release.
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
