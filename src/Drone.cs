/*
 * Keeps a LaserWeapon locked on random enemies: the drone turns toward its target and fires a beam
 * after a short wait. Activate switches it on in Waiting. Each Update drops a target that is
 * inactive, dead or off the main camera, picks a new random enemy when none is held, and then
 * starts the beam once the wait timer has run out. The target's Died handler is attached only
 * while that target is held.
 */
using aldetor.config;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    [RequireComponent(typeof(LaserWeapon))]
    public class Drone : MonoBehaviour, IPoolingAware
    {
        public enum State
        {
            None,
            TargetLocked,
            Waiting,
        }

        private LaserWeapon weapon;
        private bool active;

        private Destructible target;

        private State state;
        private float waitTimer;
        
        private CachedCamera camera = new CachedCamera();

        void Awake()
        {
            weapon = GetComponent<LaserWeapon>();
        }

        public void SetDPS(double _dps)
        {
            weapon.SetDPS(_dps);
        }
        
        public void SetCritStats(double _chance, double _factor)
        {
            weapon.SetCritStats(_chance, _factor);
        }

        public void Activate()
        {
            active = true;
            // waitTimer is left as it is, so after Reset it is 0. The first Update pushes it below
            // zero, and the beam fires as soon as a target is found.
            state = State.Waiting;
            weapon.ActivateWeapon();
        }

        void SetTarget(Enemy _enemy)
        {
            var destructible = _enemy.GetComponent<Destructible>();
            // A dead enemy, or one with no Destructible, leaves target null, so the next Update
            // simply picks another random enemy.
            if (destructible != null && destructible.IsAlive)
            {
                target = destructible;
                destructible.Died += onObjectDied;                
            }
        }

        private void releaseTarget()
        {
            if (target != null)
            {
                target.Died -= onObjectDied;
            }
            target = null;
            weapon.DeactivateBeam();
            state = State.Waiting;
            waitTimer = 0.5f;            
        }

        private void onObjectDied(Destructible _destructible)
        {
            releaseTarget();
        }

        void Update()
        {
            if (active)
            {
                if (state == State.Waiting && waitTimer >= 0f)
                {
                    waitTimer -= TimeManager.DeltaTime;
                }
                
                if (target != null)
                {
                    if (!target.gameObject.activeInHierarchy || !target.IsAlive || !GameUtil.IsVisible(camera.Main, target.ColliderPosition))
                    {
                        releaseTarget();
                    }
                }
                
                // Runs after the release check, so a lost target is replaced in the same frame.
                // The new one still waits out the 0.5 s that releaseTarget set.
                if (target == null)
                {
                    var enemy = EnemyManager.Instance.GetRandomEnemy();
                    if (enemy)
                    {
                        SetTarget(enemy);     
                    }
                }

                if (target != null)
                {
                    if (state == State.Waiting && waitTimer <= 0f)
                    {
                        weapon.ActivateBeam();
                        state = State.TargetLocked;
                    }
                    
                    var aim = target.ColliderPosition - transform.position;
                    var rot = Quaternion.LookRotation(aim.normalized, Vector3.up);
                    // Turns at most 60 degrees per second, for example 1.2 degrees in a 0.02 s
                    // frame, so the drone swings toward a new target over several frames.
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, 60f * TimeManager.DeltaTime);
                }
            }
        }
        
        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
            active = false;
            state = State.None;
            if (target != null)
            {
                target.Died -= onObjectDied;
            }
            target = null;
            waitTimer = 0f;
        }
    }
}
