/*
 * Spawns Count pooled LaserRay objects at random screen positions, one per Delay interval after
 * Activate. Each ray aims at a random enemy when one exists. RequiredPrefetchables declares the
 * ray prefab and Count so that enough rays can be prefetched.
 */
using UnityEngine;
using aldetor.util;
namespace aldetor {
	public class LaserStorm : MonoBehaviour, IPrefetchRequired {
		public Prefetchable LaserRay;
		public float Delay;
		public int Count;
		private float elapsedTime;
		private bool active;
		private int laserCount;
		private double damage;
		private CachedCamera cachedCamera = new CachedCamera();
		private void Awake() {
		}
		public void SetDamage(double _damage) {
			damage = _damage;
		}
		private void Update() {
			if(active) {
				elapsedTime += TimeManager.DeltaTime;
				if(elapsedTime >= Delay) {
					// Subtracting Delay keeps the leftover time. With Delay 0.5 and elapsed 0.52,
					// 0.02 carries over. At most one ray spawns per frame.
					elapsedTime -= Delay;
					Enemy enemy = EnemyManager.Instance.GetRandomEnemy();
					if(enemy != null) {
						GameObject ray = PooledObjectManager.Instance.GetObject(LaserRay, GameUtil.GetRandomScreenPosition(cachedCamera.Main), Quaternion.identity);
						LaserRay rayScript = ray.GetComponent<LaserRay>();
						rayScript.SetDamage(damage, false);
						rayScript.SetTarget(enemy.Destructible);
					}
					else {
						Vector3 position = GameUtil.GetRandomScreenPosition(cachedCamera.Main);
						PooledObjectManager.Instance.GetObject(LaserRay,position,Quaternion.identity);
					}
					laserCount++;
					if(laserCount >= Count) {
						active = false;
					}
				}
			}
		}
		public void Activate() {
			active = true;
			elapsedTime = 0.0f;
			laserCount = 0;
		}
		public PrefetchInfo[] RequiredPrefetchables {
			get {
				return new PrefetchInfo[] {
					new PrefetchInfo {
						Prefab = LaserRay,
						Count = Count
					}
				};
			}
		}
	}
}
