/*
 * Moves a pooled projectile straight along its forward direction, drags an optional trail with it,
 * and on trigger contact deals its damage and spawns an optional explosion. Reset registers it
 * with ProjectileManager, and Update_internal is the per-tick move, taking a delta time instead of
 * running as a Unity Update. Release unregisters it and stops the trail. DoSanityCheck reports
 * prefab setup the trigger logic relies on, and RequiredPrefetchables lists the trail and
 * explosion for pooling ahead of use.
 */
using aldetor.debug;
using UnityEngine;
using aldetor.util;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable), typeof(Rigidbody))]
    [DisallowMultipleComponent]
    public class SimpleProjectile : MonoBehaviour, ISanityCheck, IPoolingAware, IPrefetchRequired, IProjectile
    {
        public SoundList SoundList = new SoundList();

        public Prefetchable MissileTrail, OnHitExplosion;
        private Transform myTransform;
        private GameObject trail;
        private double damage;
        /// <summary>
        /// Units per second along forward; it stays 80 until SetSpeed changes it.
        /// </summary>
        private float speed = 80.0f;
        /// <summary>
        /// Reset clears this for each reuse. While it is set, contacts still release the projectile
        /// but deal no damage and spawn no explosion.
        /// </summary>
        bool disarmed = false;

        AudioSource audioSource;

        DamageContext damageContext;

        public void SetDamageContext(DamageContext _ctx)
        {
            this.damageContext = _ctx;
        }

        public double Damage 
        { 
            get { 
                return this.damage;
            } 
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        void Awake ()
        {
            myTransform = transform;
            audioSource = GetComponent<AudioSource>();

            // Awake gives each projectile its own context, so OnTriggerEnter can clone it even if
            // SetDamageContext is never called.
            damageContext = new DamageContext();
        }

        public void SetSpeed(float _speed)
        {
            this.speed = _speed;
        }

        public void SetDamage(double _damage)
        {
            this.damage = _damage;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ProjectileManager.Instance.Unregister(this);
            if (this.trail != null)
            {
                Trail t = this.trail.GetComponent<Trail>();
                if (t != null)
                {
                    t.StopSpawningParticles();
                }
            }

            // Dropping the reference lets the next use spawn a fresh trail on its first tick; here
            // the old trail is only told to stop spawning particles, not released.
            this.trail = null;
        }

        public void Disarm()
        {
            this.disarmed = true;
        }

        void OnEnable()
        {
            this.SoundList.PlayRandomSound(audioSource);
        }

        public void Reset()
        {
            this.disarmed = false;
            ProjectileManager.Instance.Register(this);
        }

        CachedCamera cachedCamera = new CachedCamera();

        public void Update_internal(float _dt)
        {
            // Leaving the screen returns the projectile to the pool and ends the tick before any
            // trail spawn or movement.
            if (GameUtil.IsOutOfScreenDestroyable(cachedCamera.Main, transform.position))
            {
                PooledObjectManager.Instance.ReleaseObject (gameObject);
                return;
            }
            // The trail starts at the first tick, once the projectile stands where it was fired.
            if (this.trail == null && MissileTrail != null)
            {
                this.trail = PooledObjectManager.Instance.GetObject(MissileTrail, transform.position, transform.rotation);
            }
            // Example: speed 80 and _dt 0.02 advance the projectile 1.6 units along its rotation's
            // forward axis.
            myTransform.position += transform.rotation * Vector3.forward * this.speed * _dt;
            if (trail)
            {
                trail.transform.position = transform.position;
            }
        }

        void OnTriggerEnter(Collider collider)
        {
            // Release is requested first; the damage, context clone and explosion below still read
            // this object's fields and transform within the same call.
            PooledObjectManager.Instance.ReleaseObject (gameObject);
            if (!this.disarmed)
            {
                IDamageable d = collider.GetComponentInParent<IDamageable>();
                if (d != null)
                {
                    // Cloning gives each hit its own copy of the context.
                    d.AddDamage(damage, this.damageContext.Clone(), true, false);
                }

                // Explosion
                if (OnHitExplosion != null)
                {
                    PooledObjectManager.Instance.GetObject(OnHitExplosion, transform.position, transform.rotation);
                }
            }
        }

        public bool DoSanityCheck()
        {
            bool ret = true;
            Collider collider = GetComponent<Collider>();
            if (!collider)
            {
                Debug.LogWarning("Projectile has no collider attached!", gameObject);
                ret = false;
            } 
            else if (!collider.isTrigger)
            {
                Debug.LogWarning("Projectile Collider has to be a Trigger!", gameObject);
                ret = false;
            }
            // A wrong layer only logs a warning and leaves the result unchanged.
            if (gameObject.layer != LayerMask.NameToLayer("Projectile") && gameObject.layer != LayerMask.NameToLayer("EnemyProjectile"))
            {
                Debug.LogWarning("Projectile has to be in Layer Projectile or in Layer EnemyProjectile!", gameObject);
            }

            Rigidbody body = GetComponent<Rigidbody>();
            if (!body)
            {
                Debug.LogWarning("Projectile has no Rigid Body attached!", gameObject);
                ret = false;
            }
            else
            {
                if (!body.isKinematic)
                {
                    Debug.LogWarning("Projectiole Rigidbody has to be kinematic!", gameObject);
                    ret = false;
                }
                if (body.useGravity)
                {
                    Debug.LogWarning("Projectile Rigidbody should not use Gravity!", gameObject);
                    ret = false;
                }
            }
            return ret;
        }
        public PrefetchInfo[] RequiredPrefetchables
        {
            get
            {
                return new PrefetchInfo[] {  new PrefetchInfo { Prefab = MissileTrail , Count = 1}, 
                    new PrefetchInfo { Prefab = OnHitExplosion , Count = 1} };
            }
        }
    }
}
