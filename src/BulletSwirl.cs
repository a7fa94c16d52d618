/*
 * Fires pooled projectiles one at a time around a full circle from the player ship's position,
 * then returns itself to the pool and invokes the completion callback. Reset attaches it to the
 * ship and zeroes the counters. Update emits one bullet per BurstDelay seconds, turning the yaw by
 * 360/Bullets degrees each time, until Bullets * Rounds bullets are out. Activate only stores the
 * callback, so Update's firing is not gated by it. SetAbilityValue supplies each bullet's damage.
 */
using UnityEngine;
using aldetor.config;

namespace aldetor
{
    public class BulletSwirl : IAbility, IPoolingAware
    {
        public Prefetchable Projectile;
        public int Rounds = 3;
        public int Bullets = 36;
        public float BurstDelay = 0.05f;
        public float Speed = 10.0f;

        System.Action completionCallback;
        double damage;
        float timeElapsed;
        int bulletCount;

        public override void Activate(System.Action _callback)
        {
            completionCallback = _callback;
        }

        public override void SetAbilityValue(double _val)
        {
            damage = _val;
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

        // Update is called once per frame
        void Update()
        {
            // Re-centred every frame so the swirl stays on its parent.
            this.transform.localPosition = Vector3.zero;

            timeElapsed += TimeManager.DeltaTime;
            if (timeElapsed >= BurstDelay)
            {
                // Subtracting keeps the overshoot, but only one bullet fires per frame, even when
                // several delays have elapsed.
                timeElapsed -= BurstDelay;

                // Yaw about Y: with 36 bullets the step is 10°, so bullet 0 faces -180°, bullet 18
                // faces 0°, and bullet 36 starts the next round at 180°, which is the same
                // heading.
                Quaternion spawnRot = Quaternion.Euler(0, -180 + bulletCount * (360f / Bullets), 0);
                GameObject simpleProjGO = PooledObjectManager.Instance.GetObject(Projectile, this.transform.position, spawnRot);
                SimpleProjectile simpleProj = simpleProjGO.GetComponent<SimpleProjectile>();
                // A prefab without SimpleProjectile is still spawned, keeping its own damage and
                // speed.
                if (simpleProj != null)
                {
                    simpleProj.SetDamage(damage);
                    simpleProj.SetSpeed(Speed);
                }

                bulletCount++;
                // With the defaults, this ends after 3 * 36 = 108 bullets.
                if (bulletCount >= Bullets * Rounds)
                {
                    // The callback is read first so it is still invoked after the object has been
                    // handed back to the pool.
                    System.Action completionTemp = completionCallback;
                    PooledObjectManager.Instance.ReleaseObject(gameObject);
                    if (completionTemp != null)
                    {
                        completionTemp();
                    }
                }
            }
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        public void Reset()
        {
            if (PlayerShipHelper.PlayerShip != null)
            {
                PlayerShip ship = PlayerShipHelper.PlayerShip;
                // Passing false keeps local values, so the swirl is placed at the ship's origin
                // rather than holding its world position.
                this.transform.SetParent(ship.transform, false);

                this.transform.localPosition = Vector3.zero;
                this.transform.rotation = Quaternion.identity;
            }
            // Counters are cleared even when no ship exists; the object then stays wherever the
            // pool put it.
            timeElapsed = 0;
            bulletCount = 0;
        }

        public override double GetFinalAbilityValue(double _val) { return 0; }
    }
}
