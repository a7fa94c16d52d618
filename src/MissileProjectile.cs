/*
 * Moves a pooled missile along a spline that starts with a launcher-given path and ends at its
 * target's collider. Each step rebuilds the spline and places the missile at elapsed time times
 * speed along it. Without a target it follows the start path, then flies straight on. Damage is
 * claimed on the target in advance. A hit settles that claim through AddDamage, while release,
 * disarming, leaving the screen or an inactive target give it back with ReduceFutureDamage. Reset
 * registers the missile with ProjectileManager and release unregisters it.
 */
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor {
	//-------------------------------------------------------
	//-------------------------------------------------------
	[RequireComponent(typeof (Prefetchable))]
	[RequireComponent(typeof (Rigidbody))]
	[DisallowMultipleComponent]
	public class MissileProjectile : MonoBehaviour, aldetor.debug.ISanityCheck, IPoolingAware, IPrefetchRequired, IProjectile {
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public Prefetchable MissileTrail;
		public Transform TrailAnchor;
		public Prefetchable OnHitExplosion;
		private AudioSource audioSource;
		[Header("Sounds")]
		public SoundList SoundList = new SoundList();
		/// <summary>
		/// Turns off automatic retargeting, both when the target dies and when the missile has
		/// none.
		/// </summary>
		public bool NoRetargeting;
		
		[Header("Vampire")]
		public bool IsVampire;
		/// <summary>
		/// Fraction of the applied damage that vampire missiles return to the player ship as
		/// health.
		/// </summary>
		public double HealthFactor;
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		private CachedCamera cachedCamera = new CachedCamera();

		//-------------------------------------------------------
		//-------------------------------------------------------
		private Transform myTransform;
		private LazySplineIterator splineIterator;
		private Destructible target;
		private GameObject trail;
		private float speed = 80;
		private List<Vector3> startPath;
		private float elapsedTime;
		private bool endReached;
		
		private	double damage;
		private bool isCriticalHit;
		private bool disarmed;

		private Vector3 lastDirection = Vector3.forward;
		/// <summary>
		/// Set for objects on the EnemyProjectile layer; such missiles skip the no-target search in
		/// Update_internal.
		/// </summary>
		private bool targetsPlayer;

		/// <summary>
		/// exploded marks a hit and disarmed a withdrawn missile; either one stops onObjectReleased
		/// from returning the claimed damage again.
		/// </summary>
		private bool exploded;
		/// <summary>
		/// Cleared by SetTarget(target, false); while false the missile never picks a new target on
		/// its own.
		/// </summary>
		private bool searchNewTarget = true;
		
		private DamageContext damageContext;

		public void SetDamageContext(DamageContext _ctx) {
			damageContext = _ctx;
		}
		
		public double Damage { get { return damage; } }

		public GameObject GetGameObject() {
			return gameObject;
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		private void Awake() {
			myTransform = transform;
			targetsPlayer = gameObject.layer == LayerMask.NameToLayer("EnemyProjectile");
			audioSource = GetComponent<AudioSource>();
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void SetSpeed(float _speed) {
			speed = _speed;
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void SetDamage(double _damage, bool _isCrit) {
			damage = _damage;
			isCriticalHit = _isCrit;
		}

		public void SetSearchNewTarget(bool _val) {
			searchNewTarget = _val;
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void SetTarget(Destructible _target, bool _searchNewTarget = true) {
			searchNewTarget = _searchNewTarget;
			// A dead target is ignored and the current one kept, but searchNewTarget is updated
			// either way.
			if (_target.IsAlive) {
				_target.Died += OnTargetDied;
				_target.ObjectReleased += OnTargetReleased;
				target = _target;
			}
		}

		//-------------------------------------------------------
		//-------------------------------------------------------
		private void OnTargetReleased(Destructible _destructible) {
			// Release of the target is handled like its death.
			OnTargetDied(_destructible);
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		private void OnTargetDied(Destructible _destructible) {
			_destructible.Died -= OnTargetDied;
			_destructible.ObjectReleased -= OnTargetReleased;
			target = null;
			
			// A replacement gets the damage claimed, and the current position is appended to
			// startPath so the new spline bends from here towards it.
			if(!NoRetargeting && searchNewTarget) {
				var newTarget = EnemyManager.Instance.GetNearestEnemy(transform.position);
				if (newTarget) {
					var d = newTarget.GetComponent<Destructible>();
					d.AddFutureDamage(damage, damageContext);
					SetTarget(d);
	
					startPath.Add(transform.position);
				}
			}
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void SetStartPath(List<Vector3> _path) {
			startPath = _path;
			
			if (MissileTrail) {
				Transform tmpAnchor = TrailAnchor;
				if (tmpAnchor == null) {
					tmpAnchor = transform;
				}
				
				trail = PooledObjectManager.Instance.GetObject(MissileTrail, tmpAnchor.position, tmpAnchor.rotation);
			}

			// The first path segment sets the starting heading; with a single point the previous
			// heading stays.
			if(_path.Count > 1)
				lastDirection = (_path[1]-_path[0]).normalized;
		}
		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void onObjectReleased(GameObject _releasedObject) {

			// A hit or a disarm has already settled the claimed damage, so only a missile still
			// underway gives it back here.
			if(target != null && !exploded && !disarmed)
				target.ReduceFutureDamage(damage);

			ProjectileManager.Instance.Unregister(this);
			
			if(target) {
				target.Died -= OnTargetDied;
				target.ObjectReleased -= OnTargetReleased;
			}

			target = null;
			
			if (trail != null) {
				var trailComponent = trail.GetComponent<Trail>();
				if (trailComponent != null) {
					trailComponent.StopSpawningParticles();
				}
			}
			trail = null;
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void Disarm() {
			// Withdraws the claimed damage once; the missile keeps flying but deals no damage and
			// spawns no explosion on hit.
			if(target && !disarmed)
				target.ReduceFutureDamage(damage);
			disarmed = true;
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
		void OnEnable () {
			SoundList.PlayRandomSound(audioSource);
		}
		//-------------------------------------------------------
		//-------------------------------------------------------
		public void Reset() {
			isCriticalHit = false;
			exploded = false;
			// Clears per-flight state for reuse from the pool, empties the start path list in
			// place and registers with ProjectileManager again.
			elapsedTime = 0;
			disarmed = false;
			target = null;
			
			if (startPath != null) {
				startPath.Clear();
			}

			ProjectileManager.Instance.Register(this);
		}

		//-------------------------------------------------------
		//-------------------------------------------------------
		public void Update_internal(float _dt) {
			// A zero or negative step leaves the missile untouched.
			if (_dt <= 0) {
				return;
			}
			

			//-----------------------------------
			//kill if out of screen
			if (GameUtil.IsOutOfScreenDestroyable(cachedCamera.Main, transform.position)) {
				PooledObjectManager.Instance.ReleaseObject(gameObject);
				
				if(target) {
					target.ReduceFutureDamage(damage);
					target = null;
				}
				
				return;
			}

			elapsedTime += _dt;

			// A target that became inactive without dying or being released is dropped, and its
			// claimed damage is returned.
			if (target != null && !target.gameObject.activeInHierarchy) {
				target.ReduceFutureDamage(damage);
				target.Died -= OnTargetDied;
				target.ObjectReleased -= OnTargetReleased;
				target = null;
			}

			//if we have no target, try to find a new one
			if (target == null && searchNewTarget && !NoRetargeting && !targetsPlayer) {
				var newTarget = EnemyManager.Instance.GetNearestEnemy(transform.position);

				if (newTarget) {
					var d = newTarget.GetComponent<Destructible>();
					d.AddFutureDamage(damage, damageContext.Clone());
					SetTarget(d);

					// The new chase starts at the current position with a point 10 units along the
					// current heading, so the curve leaves in the direction of flight, and
					// elapsedTime restarts at 0.
					startPath.Clear();
					startPath.Add(transform.position);
					startPath.Add(transform.position + 10 * lastDirection);
				
					elapsedTime = 0;
				}
			}

			if (target != null) {
				
				var tmpPath = new List<Vector3>();

				for (int i = 0; i < startPath.Count; i++) {
					tmpPath.Add(startPath[i]);
				}

				// The target's collider position is appended fresh each step, so the spline
				// follows a moving target.
				tmpPath.Add(target.ColliderPosition);
	
				//-----------------
				splineIterator = new LazySplineIterator(tmpPath);
				// E.g. 0.5 s at the launcher's speed of 80 puts the missile 40 units along the
				// spline.
				splineIterator.Increase(elapsedTime * speed);
				endReached = splineIterator.EndReached;

				// Reaching the end without a trigger hit restarts the chase from the current
				// position, as for a new target.
				if (endReached) {
					startPath.Clear();
					startPath.Add(transform.position);
					startPath.Add(transform.position + 10 * lastDirection);
					elapsedTime = 0;
				} else {
					var mvDir = splineIterator.Position - myTransform.position;
					lastDirection = mvDir.normalized;

					if (lastDirection.sqrMagnitude > 0) {
						transform.rotation = Quaternion.LookRotation(lastDirection, Vector3.up);	
					}
				}

				//-----------------
				transform.position = splineIterator.Position;
			} else {
				splineIterator = new LazySplineIterator(startPath);
				splineIterator.Increase(elapsedTime * speed);
				
				if (!splineIterator.EndReached) {
					var mvDir = splineIterator.Position - myTransform.position;
					lastDirection = mvDir.normalized;
					if (lastDirection.sqrMagnitude > 0) {
						transform.rotation = Quaternion.LookRotation(lastDirection, Vector3.up);	
					}
					transform.position = splineIterator.Position;

				} else {
					// lastDirection is either normalized or zero, so this catches only a zero
					// heading and falls back to the missile's forward axis.
					if (lastDirection.sqrMagnitude <= 0.5f)
						lastDirection = transform.rotation * Vector3.forward;
					
					//-------
					myTransform.position += lastDirection * speed * _dt;
					myTransform.rotation = Quaternion.LookRotation(lastDirection, Vector3.up);
				}
			}
			
			//-------
			if (trail) {
				if (TrailAnchor != null) {
					trail.transform.position = TrailAnchor.position;
				}else
					trail.transform.position = transform.position;
			}
		}

		private void OnTriggerEnter(Collider collider) {
			// Only the current target's own collider counts, so the missile passes through other
			// colliders.
			if (target && collider.GetInstanceID() == target.Collider.GetInstanceID()) {
				// exploded is set before release so onObjectReleased does not return the claimed
				// damage a second time.
				exploded = true;
				PooledObjectManager.Instance.ReleaseObject(gameObject);

				if (!disarmed) {
					var tmp = collider.GetComponentInParent<IDamageable>();
					if (tmp != null) {
						if (IsVampire) {
							// Healing uses what GetAppliedDamage returns before AddDamage runs,
							// e.g. 40 with HealthFactor 0.25 heals the player ship by 10.
							var appliedDmg = tmp.GetAppliedDamage(damage, damageContext.Clone());
							if(PlayerShipHelper.PlayerShip != null)
								PlayerShipHelper.PlayerShip.Destructible.AddHealth(appliedDmg * HealthFactor); 
						}
						tmp.AddDamage(damage, damageContext.Clone(), _reduceFutureDamage: true, _isCrit: isCriticalHit);
					}

					if (OnHitExplosion != null) {
						PooledObjectManager.Instance.GetObject(OnHitExplosion, transform.position, transform.rotation);
					}
				}
			}
		}

		
		//-------------------------------------------------------
		//-------------------------------------------------------
		public bool DoSanityCheck() {
			var rv = true;
			var col = GetComponent<Collider>();
			if (!col) {
				Debug.LogWarning("Projectile has no collider attached!", gameObject);
				rv = false;
			} else {
				if (!col.isTrigger) {
					Debug.LogWarning("Projectile Collider has to be a Trigger!", gameObject);
					rv = false;
				}
			}

			// A wrong layer only logs a warning and does not fail the check.
			if (gameObject.layer != LayerMask.NameToLayer("Projectile") && gameObject.layer != LayerMask.NameToLayer("EnemyProjectile")) {
					Debug.LogWarning("Projectile has to be in Layer Projectile or in Layer EnemyProjectile!", gameObject);
			}
            
            
			var rid = GetComponent<Rigidbody>();
			if (!rid) {
				Debug.LogWarning("Projectile has no Rigid Body attached!", gameObject);
				rv = false;
			} else {
				if (!rid.isKinematic) {
					Debug.LogWarning("Projectiole Rigidbody has to be kinematic!", gameObject);
					rv = false;
				}
				if (rid.useGravity) {
					Debug.LogWarning("Projectile Rigidbody should not use Gravity!", gameObject);
					rv = false;
				}
			}

			return rv;
		}

	    public PrefetchInfo[] RequiredPrefetchables {
	        // One trail and one explosion are prefetched for each missile prefab.
	        get { return new[] {new PrefetchInfo() {Prefab = MissileTrail, Count = 1}, new PrefetchInfo() {Prefab = OnHitExplosion, Count = 1}}; }
	    }
	}
} // namespace aldetor
