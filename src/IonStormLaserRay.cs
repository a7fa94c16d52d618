/*
 * Pooled laser beam that alternates between beam phases and pauses on a countdown timer, turning
 * toward enemies and damaging those along its forward ray. Activate and Deactivate set the outer
 * state. Update drives the timer, the width and color easings, targeting and damage, while
 * ActivateLaser and DeactivateLaser start the fade in and out. Reset and onObjectReleased restore
 * the fields for reuse.
 */
using UnityEngine;
using aldetor.util;

namespace aldetor {
  [RequireComponent(typeof(LineRenderer))]
  public class IonStormLaserRay : MonoBehaviour, IPoolingAware {

    public enum State {
      Inactive,
      Active,
      PendingShutdown
    }

    public enum TargetMode {
      Once,
      Retarget,
      Static
    }

    public float Width;
    public Vector2 Speed;
    public float offset = 0f;
    public float BeamTime;
    public float Pause;

    public TargetMode Mode;

    /// <summary>
    /// A value of -1 marks a stat as not overridden; getCritFactor treats that as chance 0 and
    /// extra factor 0.
    /// </summary>
    private double overridenCritChance = -1;
    private double overridenCritFactor = -1;

    private double currentCritFactor = 0;

    public void SetCritStats(double _chance, double _factor) {
      overridenCritChance = _chance;
      overridenCritFactor = _factor;
    }

    private double damage = 0f;

    private LineRenderer lineRenderer;
    private Material mat;

    private ValueEasing widthEasing;
    private ValueEasing colorEasing;

    private float timer;
    private bool laserState;
    private bool beamActive;

    public bool BeamActive {
      get {
        return beamActive;
      }
    }

    private State state = State.Inactive;

    public void Activate() {
      state = State.Active;
    }

    /// <summary>
    /// With no beam showing, the ray stops at once. Otherwise it stays PendingShutdown until Update
    /// sees the fade-out end.
    /// </summary>
    public void Deactivate() {
      state = State.PendingShutdown;
      if (!beamActive) {
        state = State.Inactive;
      }
    }

    private float damageTextTimer = 0f;
    private double accumulatedDamage = 0f;

    public void SetDamage(double _damage) {
      damage = _damage;
    }

    private DamageContext damageContext;

    private void Awake() {
      lineRenderer = GetComponent<LineRenderer>();
      // Copying the material keeps this ray's texture scrolling and color changes from affecting
      // other renderers that share it.
      mat = new Material(lineRenderer.material);
      lineRenderer.material = mat;
      damageContext = new DamageContext();
      damageContext.DamageSource = Destructible.DamageReceiverType.Player;
      damageContext.DamageType = WeaponType.Laser;
    }

    private Enemy enemy;

    private void Update() {
      // A target that is no longer active in the hierarchy is forgotten here; in Retarget mode a
      // new one is fetched below.
      if (enemy != null && !enemy.gameObject.activeInHierarchy) {
        enemy = null;
      }

      if (state == State.Inactive) {
        return;
      }

      if (enemy == null && Mode == TargetMode.Retarget) {
        enemy = EnemyManager.Instance.GetEnemyWithMostHealth();
      }

      float deltaTime = TimeManager.DeltaTime;
      damageTextTimer += deltaTime;

      mat.mainTextureOffset += deltaTime * Speed;
      if (widthEasing != null) {
        widthEasing.Increase(deltaTime);
        lineRenderer.SetWidth(widthEasing.Current, widthEasing.Current);
        if (widthEasing.EndReached) {
          widthEasing = null;
        }
      }
      if (colorEasing != null) {
        colorEasing.Increase(deltaTime);
        lineRenderer.SetColors(Color.white * colorEasing.Current, Color.white * colorEasing.Current);
        // The beam counts as off only when a fade ends during a pause phase, so damage keeps being
        // dealt through the 0.2 fade-out.
        if (colorEasing.EndReached) {
          colorEasing = null;
          if (!laserState) {
            beamActive = false;
          }

          if (state == State.PendingShutdown && !beamActive) {
            state = State.Inactive;
          }
        }
      }

      timer -= deltaTime;
      // Adding to the timer instead of assigning it keeps the overshoot, e.g. timer -0.02 with
      // BeamTime 2 becomes 1.98.
      if (timer < 0) {
        laserState = !laserState;
        if (laserState) {  //next state
          timer += BeamTime;
          ActivateLaser();
        }
        else {
          timer += Pause;
          DeactivateLaser();
        }
      }

      // damage is a per-second rate. 50 at a 0.02 frame gives 1, which is scaled by the crit
      // factor rolled when the beam started, so it becomes 1.5 for a factor of 1.5.
      double baseDamage = damage * TimeManager.DeltaTime;
      if (beamActive) {
        Ray ray = new Ray(transform.position, transform.rotation * Vector3.forward);
        RaycastHit[] hits;
        // Only colliders on the Enemy layer are hit, and the ray passes through all of them rather
        // than stopping at the first.
        hits = Physics.RaycastAll(ray, 100000000.0f, 1 << LayerMask.NameToLayer("Enemy"));

        double totalPain = 0;
        for (int i = 0; i < hits.Length; i++) {
          RaycastHit hit = hits[i];
          Destructible d = hit.collider.gameObject.GetComponentInParent<Destructible>();
          if (d != null) {
            d.AddDamage(baseDamage * currentCritFactor, damageContext.Clone(), false, currentCritFactor > 1);
            totalPain += baseDamage * currentCritFactor;
          }
        }
      }
      if (enemy != null) {
        Quaternion rot = Quaternion.LookRotation(enemy.Position - transform.position, Vector3.up);
        // The ray turns toward the target by at most 90 degrees per unit of game time, so it
        // follows a moving enemy gradually instead of snapping.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, TimeManager.DeltaTime * 90);
      }
    }

    private void ActivateLaser() {
      if (enemy != null) {
        // Unsubscribing from the previous target first stops a former target's release from
        // clearing the newly chosen one.
        enemy.Destructible.ObjectReleased -= onTargetDestructed;
      }

      // Static mode keeps whatever target is already set; Once and Retarget pick the enemy with
      // the most health at each beam start.
      if (Mode != TargetMode.Static) {
        enemy = EnemyManager.Instance.GetEnemyWithMostHealth();
      }
      if (enemy) {
        enemy.Destructible.ObjectReleased += onTargetDestructed;
        Quaternion faceTarget = Quaternion.LookRotation(enemy.Position - transform.position, Vector3.up);
        transform.rotation = faceTarget;
      }

      widthEasing = new ValueEasing(0, Width, 0.2f, EasingEquations.CubicEaseOut);
      colorEasing = new ValueEasing(0f, 1f, 0.2f, EasingEquations.CubicEaseOut);

      // The crit roll happens once per beam phase, so every tick of that beam uses the same
      // multiplier.
      currentCritFactor = getCritFactor();

      beamActive = true;
      damageContext.UpdateRNG();
    }

    private void onTargetDestructed(Destructible _destructible) {
      _destructible.ObjectReleased -= onTargetDestructed;
      enemy = null;
    }

    private void DeactivateLaser() {
      widthEasing = new ValueEasing(Width, 0, 0.2f, EasingEquations.CubicEaseIn);
      colorEasing = new ValueEasing(1f, 0, 0.2f, EasingEquations.CubicEaseIn);
    }

    /// <summary>
    /// Restores the crit sentinels so a reused ray does not carry over the previous crit settings.
    /// </summary>
    public void onObjectReleased(GameObject _releasedObject) {
      overridenCritChance = -1;
      overridenCritFactor = -1;
      currentCritFactor = 0;
    }

    private double getCritFactor() {
      double chance = 0f;
      if (overridenCritChance >= 0) {
        chance = overridenCritChance;
      }
      // Random.value can equal both 0 and 1, so a chance of 1 always crits. For example, chance
      // 0.25 with factor 0.5 makes about a quarter of the beams deal 1.5 times damage.
      double rnd = UnityEngine.Random.value;
      if (rnd <= chance) {
        double factor = 0d;
        if (overridenCritFactor >= 0) {
          factor = overridenCritFactor;
        }
        return 1f + factor;
      }
      return 1;
    }

    public void Reset() {
      timer = offset;
      lineRenderer.SetWidth(0, 0);
      widthEasing = null;
      colorEasing = null;
      state = State.Inactive;
      beamActive = false;
      damageTextTimer = 0f;
      accumulatedDamage = 0f;
    }
  }
}
