/*
 * Schedules and animates flying HUD particles. SpawnParticles records a request; each frame,
 * Update releases that request's particles spread over 0.15 seconds and advances every live one.
 * Particles come from PooledObjectManager and are parented under this object. They return to the
 * pool when they raise EndReached, and at that point the request's callback runs once for each
 * particle. A single scene-wide instance is kept in a static field.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.ui;

namespace aldetor.ui
{ 
    public class HudParticleManager : MonoBehaviour
    {
        private static HudParticleManager instance;

        private class SpawnInfo
        {
            public Prefetchable Icon;
            public Vector3 Position;
            public int Count;
            public float SpawnDuration;
            public HudPositionHelper.Type Target;
            public Sprite Sprite;

            public float lastSpawn;
            public float timeElapsed;
            public int SpawnedCount;
            /// <summary>
            /// Launch speed and target pull are each varied by ±10% per particle;
            /// gravityFadeDuration becomes the particle's initDuration.
            /// </summary>
            public float Speed = 600;
            public float Gravity = 2000;
            public float gravityFadeDuration = 0.15f;

            public System.Action callback;
        }

        List<SpawnInfo> scheduledSpawn = new List<SpawnInfo>();

        List<HudParticle> particles = new List<HudParticle>();

        public static HudParticleManager Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            // A second manager destroys itself, so the static field keeps pointing to the first.
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }
        }

        void OnDestroy()
        {
            // Only the registered instance clears the static field, so destroying a duplicate
            // leaves it in place.
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        public void SpawnParticles(Prefetchable _icon, Vector3 _position, int _count, HudPositionHelper.Type _target, Sprite _sprite = null, System.Action _callback = null)
        {
            TutorialAwareUI tutUI = HudPositionManager.Instance.GetComponent<TutorialAwareUI>(_target);

            // Avoid spawning particles for UI elements that are currently not in use, such as tutorial targets.
            if (tutUI != null && !tutUI.IsActivated)
            {
                return;
            }
            SpawnInfo info =new SpawnInfo();
            info.Icon = _icon;
            info.Position = _position;
            info.Count = _count;
            info.Target = _target;
            info.Sprite = _sprite;
            info.SpawnDuration = 0.15f;
            info.callback = _callback;
            var component = _icon.GetComponent<HudParticle>();
            // The prefab's own GravityFadeDuration replaces the default when the prefab carries a
            // HudParticle.
            if (component!=null) info.gravityFadeDuration = component.GravityFadeDuration;
            scheduledSpawn.Add(info);
        }

        private void spawnParticles()
        {
            float dt = Time.deltaTime;

            // Iterating backward lets finished requests be removed with RemoveAt without skipping
            // the next entry.
            for (int i = scheduledSpawn.Count-1; i >= 0; i--)
            {
                var info = scheduledSpawn[i];

                // Spawns are spaced evenly over SpawnDuration. With 5 particles, each is due 0.03
                // seconds after the last, so 0.07 seconds since the last spawn releases 2. The
                // number is capped at what the request still owes.
                float spawnDelta = info.SpawnDuration / info.Count;

                info.timeElapsed += dt;
                int shouldSpawn = Mathf.Min(Mathf.FloorToInt((info.timeElapsed - info.lastSpawn) / spawnDelta), info.Count - info.SpawnedCount);

                // A single particle is released on the first frame instead of waiting a full
                // interval.
                if (info.Count == 1)
                {
                    shouldSpawn = 1;
                }

                for (int k = 0; k < shouldSpawn; k++)
                {
                    spawnParticle(info);
                }

                if (info.SpawnedCount >= info.Count)
                {
                    scheduledSpawn.RemoveAt(i);
                }
            }
        }

        private void spawnParticle(SpawnInfo _info)
        {
            if (HudPositionManager.Instance.Exists(_info.Target))
            {
                GameObject particleObj = PooledObjectManager.Instance.GetObject(_info.Icon);
                HudParticle particle = particleObj.GetComponent<HudParticle>();
                particle.Callback = _info.callback;
                particle.SetType(_info.Target);
                if (_info.Sprite)
                {
                    particle.SetIcon(_info.Sprite);
                }
                // The launch direction is random on the screen plane; a lone particle instead
                // leaves within 60 degrees of the line to its target.
                float dir = UnityEngine.Random.Range(0, 2 * Mathf.PI);
                Vector3 rndSpeed = new Vector3(Mathf.Sin(dir), Mathf.Cos(dir), 0);
                Vector3 targetPos;
                if (_info.Count == 1 && HudPositionManager.Instance.GetPosition(_info.Target, out targetPos))
                {
                    Vector3 targetVec = targetPos - _info.Position;
                    rndSpeed = (Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60f, 60f)) * targetVec).normalized;
                }
                // The target pull starts blending in after gravityFadeDuration and is fully in
                // place after 1 second.
                particle.SetSpeed(rndSpeed * _info.Speed * UnityEngine.Random.Range(0.9f, 1.1f), _info.Gravity* UnityEngine.Random.Range(0.9f, 1.1f), _info.gravityFadeDuration, 1.0f);
                AddParticle(particle, _info.Position);
            }

            // The count advances even when the target was missing and nothing spawned, so the
            // request still completes and is removed.
            _info.lastSpawn = _info.timeElapsed;
            _info.SpawnedCount++;
        }

        public void AddParticle(HudParticle _particle, Vector3 _pos)
        {
            _particle.transform.SetParent(transform, true);
            _particle.transform.SetAsLastSibling();
            _particle.transform.position = _pos;
            _particle.transform.localScale = Vector3.one;
            _particle.EndReached += onParticleEnd;
            particles.Add(_particle);
        }

        /// <summary>
        /// The callback is cleared before the object goes back to the pool so a reused particle
        /// does not inherit it, and it runs last, after all cleanup.
        /// </summary>
        void onParticleEnd(HudParticle _hudParticle)
        {
            var calllback = _hudParticle.Callback;
            _hudParticle.Callback = null;
            _hudParticle.EndReached -= onParticleEnd;
            particles.Remove(_hudParticle);
            PooledObjectManager.Instance.ReleaseObject(_hudParticle.gameObject);

            if (calllback != null)
            {
                calllback();
            }
        }

        private void moveParticles()
        {
            float dt = Time.deltaTime;
            for(int i = 0; i < particles.Count; ++i)
            {
                particles[i].Update_internal(dt);
            }
        }

        /// <summary>
        /// Spawning runs before moving, so new particles are also moved in the frame they appear.
        /// </summary>
        void Update()
        {
            spawnParticles();
            moveParticles();
        }
    }
}
