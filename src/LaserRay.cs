/*
 * Drives a pooled laser beam: a LineRenderer fades in and out through a small state machine, and
 * while the beam is on it damages everything along its forward ray. Callers set damage, width,
 * target mode and type, and optionally a target, then call Activate. Each Update advances the
 * width and color easings, moves PendingActive to Active and PendingShutdown to Inactive, raycasts
 * against the Enemy or Player layer, and in Follow mode turns toward the target. A Deactivate that
 * arrives during the fade-in waits until the fade-in ends. Reset and onObjectReleased return the
 * beam to a blank state for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
using aldetor.util;

namespace aldetor {
	[RequireComponent(typeof(LineRenderer),typeof(Prefetchable))]
	public class LaserRay : MonoBehaviour, IPoolingAware {
		public enum TargetMode {
			Static,
			Follow
		}
		public enum LaserTargetType {
			Enemy,
			Player
		}
		/// <summary>
		/// PendingActive is the fade-in and PendingShutdown the fade-out; Update returns early only
		/// when the state is Inactive.
		/// </summary>
		public enum State {
			Inactive,
			Active,
			PendingActive,
			PendingShutdown
		}
		[Header("Particles")]
		public List<ParticleSystem> Particles = new List<ParticleSystem>();
		private void startParticles() {
			for (int i = 0; i < Particles.Count; i++) {
				Particles[i].Play();
	        }
		}
		private void stopParticles() {
			for (int i = 0; i < Particles.Count; i++) {
				Particles[i].Stop();
			}
		}
		public Vector2 Speed;
		private float width;
		private double damage;
		private bool isCrit;
		private TargetMode targetMode;
		private LaserTargetType targetType;
		private Destructible enemy;
		private bool useTargetPoint;
		private Transform targetPoint;
		public Destructible Target {
			get { return enemy;  }
		}
		private LineRenderer lineRenderer;
		private Material mat;
		private ValueEasing widthEasing;
		private ValueEasing colorEasing;
		private bool beamActive;
		private State state;
		private DamageContext damageContext;
		[Header("Vampire")]
		public bool IsVampire;
		public double HealthFactor;
		private bool scheduledDeactivate;
		/// <summary>
		/// With a transform given, aiming measures from that transform's position instead of this
		/// object's; null switches back.
		/// </summary>
		public void UseTargetPoint(Transform _transform) {
			if(_transform != null) {
				useTargetPoint = true;
				targetPoint = _transform;
			}
			else {
				useTargetPoint = false;
				targetPoint = null;
			}
		}
		public void SetDamage(double _damage,bool _isCrit) {
			damage = _damage;
			isCrit = _isCrit;
		}
		public void SetWidth(float _width) {
			width = _width;
		}
		public void SetTargetMode(TargetMode _mode) {
			targetMode = _mode;
		}
		public void SetTargetType(LaserTargetType _targetType) {
			targetType = _targetType;
		}
		/// <summary>
		/// Expects a non-null target. The previous target's Died handler is removed first, so an
		/// old target dying cannot clear the new one. The beam then snaps to face the new target.
		/// </summary>
		public void SetTarget(Destructible _target) {
			if(enemy != null) {
				enemy.Died -= onTargetDied;
			}
			enemy = _target;
			enemy.Died += onTargetDied;
			Quaternion look;
			if(useTargetPoint) {
				look = Quaternion.LookRotation(enemy.transform.position - targetPoint.position,Vector3.up);
			}
			else {
				look = Quaternion.LookRotation(enemy.transform.position - transform.position,Vector3.up);
			}
			
			transform.rotation = look;
		}
		private void onTargetDied(Destructible _destructible) {
			if(enemy != null) {
				enemy.Died -= onTargetDied;
			}
			enemy = null;
		}
		public void Activate() {
			// A beam on the Player layer gets Player. Otherwise it gets EliteBoss if a parent
			// Enemy is an elite boss, else Default.
			damageContext.DamageSource = Destructible.DamageReceiverType.Default;
			if(gameObject.layer == LayerMask.NameToLayer("Player")) {
				damageContext.DamageSource = Destructible.DamageReceiverType.Player;
			}
			else {
				Enemy enemy = GetComponentInParent<Enemy>();
				if(enemy!=null && enemy.IsEliteBoss) {
					damageContext.DamageSource = Destructible.DamageReceiverType.EliteBoss;
				}
			}
			damageContext.UpdateRNG();
			scheduledDeactivate = false;
			state = State.PendingActive;
			// Width goes from 0 to the set width and color from 0 to 1 over 0.2 units of delta
			// time. Update promotes the state when the color easing ends.
			widthEasing = new ValueEasing(0f,width,0.2f,EasingEquations.CubicEaseOut);
			colorEasing = new ValueEasing(0f,1f,0.2f,EasingEquations.CubicEaseOut);
			beamActive = true;
			startParticles();
			// The initial aim is not smoothed, so the beam starts pointing straight at its target.
			retarget(false);
		}
		public void Deactivate() {
			// During the fade-in only a flag is set, and Update calls Deactivate again once the
			// state is Active. In Inactive or PendingShutdown, Deactivate does nothing.
			if(state == State.PendingActive) {
				scheduledDeactivate = true;
			}
			if(state == State.Active) {
				widthEasing = new ValueEasing(width,0f,0.2f,EasingEquations.CubicEaseIn);
				colorEasing = new ValueEasing(1f,0f,0.2f,EasingEquations.CubicEaseIn);
				state = State.PendingShutdown;
				stopParticles();
				beamActive = false;
			}
		}
		private void Awake() {
			damageContext = new DamageContext();
			damageContext.DamageType = WeaponType.Laser;
			lineRenderer = GetComponent<LineRenderer>();
			// A separate material instance keeps the texture scrolling in Update limited to this
			// beam.
			mat = new Material(lineRenderer.material);
			lineRenderer.material = mat;
		}
		private void Update() {
			// A target that is deactivated without dying is dropped here, along with its Died
			// handler.
			if(enemy != null && !enemy.gameObject.activeInHierarchy) {
				enemy.Died -= onTargetDied;
				enemy = null;
			}
			if(state == State.Inactive) {
				return;
			}
			float delta = TimeManager.DeltaTime;
			if(targetType == LaserTargetType.Player) {
				delta = TimeManager.NonPlayerDeltaTime;
			}
			mat.mainTextureOffset += delta * Speed;
			if(widthEasing != null) {
				widthEasing.Increase(delta);
				lineRenderer.SetWidth(widthEasing.Current, widthEasing.Current);
				if(widthEasing.EndReached) {
					widthEasing = null;
				}
			}
			if(colorEasing != null) {
				colorEasing.Increase(delta);
				// Multiplying white by the easing value scales alpha too. At 0.5 the color is
				// (0.5, 0.5, 0.5, 0.5).
				lineRenderer.SetColors(Color.white * colorEasing.Current, Color.white * colorEasing.Current);
				if(colorEasing.EndReached) {
					colorEasing = null;
					// Both easings have the same duration, so the end of the color easing marks
					// the end of the whole fade.
					if(state == State.PendingActive) {
						state = State.Active;
						if(scheduledDeactivate) {
							scheduledDeactivate = false;
							Deactivate();
						}
					}
					if(state == State.PendingShutdown && !beamActive) {
						state = State.Inactive;
					}
				}
			}
			// Damage is a rate. For example, damage 100 with delta 0.02 deals 2 per hit this
			// frame.
			double dmg = damage * delta;
			if(beamActive) {
				Ray ray = new Ray(transform.position,transform.rotation * Vector3.forward);
				int layerMask = 1 << LayerMask.NameToLayer("Enemy");
				if(targetType == LaserTargetType.Player) {
					layerMask = 1 << LayerMask.NameToLayer("Player"); 
				}
				// RaycastAll returns every collider on the beam's layer along the ray, so several
				// targets can take damage. A destructible hit through two colliders takes damage
				// twice.
				RaycastHit[] hits = Physics.RaycastAll(ray,100000000f,layerMask);
				double foundDamage = 0.0;
				for(int c=0;c < hits.Length;c++) {
					RaycastHit hit = hits[c];
					Destructible hitDestructible = hit.collider.gameObject.GetComponentInParent<Destructible>();
					if(hitDestructible != null) {
						hitDestructible.AddDamage(dmg,damageContext.Clone(),false,isCrit);
						// Vampire beams heal the player ship by dmg times HealthFactor for each
						// hit. For example, 2 × 0.1 heals 0.2.
						if(IsVampire && PlayerShipHelper.PlayerShip != null) {
							PlayerShipHelper.PlayerShip.Destructible.AddHealth(dmg * HealthFactor,true);
						}
						foundDamage += dmg;
					}
				}
			}
			if(targetMode == TargetMode.Follow) {
				retarget(true);
			}
		}
		private void retarget(bool _smoothed) {
			float delta = TimeManager.DeltaTime;
			if(targetType == LaserTargetType.Player) {
				delta = TimeManager.NonPlayerDeltaTime;
			}
			bool doTarget = false;
			Vector3 targetPoint = Vector3.zero;
			if(targetType == LaserTargetType.Enemy && enemy != null) {
				targetPoint = enemy.ColliderPosition;
				doTarget = true;
			}
			if(targetType == LaserTargetType.Player && PlayerShipHelper.PlayerShip != null) {
				targetPoint = PlayerShipHelper.PlayerShip.Destructible.ColliderPosition;
				doTarget = true;
			}
			if(doTarget) {
				Quaternion look;
				if(useTargetPoint) {
					look = Quaternion.LookRotation(targetPoint - this.targetPoint.position,Vector3.up);
				}
				else {
					look = Quaternion.LookRotation(targetPoint - transform.position,Vector3.up);
				}
				if(_smoothed) {
					// The turn is capped at 90 degrees per unit of delta. At delta 0.016 that is
					// 1.44 degrees this frame.
					transform.rotation = Quaternion.RotateTowards(transform.rotation,look,90f * delta);
				}
				else {
					transform.rotation = look;			
				}

			}
		}
		/// <summary>
		/// Clears the crit flag, hides the line, and detaches from the target's Died event.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject) {
			isCrit = false;
			lineRenderer.SetWidth(0f,0f);
			if(enemy != null) {
				enemy.Died -= onTargetDied;
			}
		}
		/// <summary>
		/// Puts the beam back to Inactive with no easing running. Target, particles and damage are
		/// left as they are.
		/// </summary>
		public void Reset() {
			lineRenderer.SetWidth(0f,0f);
			widthEasing = null;
			colorEasing = null;
			state = State.Inactive;
			beamActive = false;
		}
	}
}
