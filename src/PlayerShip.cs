/*
 * Drives the pooled player ship. It copies ship property values from ShipManager, passed through
 * BoostHelper, into the missile launcher, machine gun and Destructible, and repeats that whenever
 * a property is upgraded or boosts change. Reset applies the values and attaches the event
 * handlers, and onObjectReleased or OnDestroy detach them. On death it spawns an explosion and
 * returns itself to the pool. Each frame it picks a new machine gun target when the current one is
 * gone or off screen.
 */
using System;
using UnityEngine;
using aldetor.config;
using aldetor.objectives;

namespace aldetor
{
[DisallowMultipleComponent]
[RequireComponent(typeof(Destructible))]
public class PlayerShip : MonoBehaviour, IPoolingAware
{
	/// <summary>
	/// Forwards the Destructible's BeforeLethalDamage event to listeners that do not need the
	/// Destructible argument.
	/// </summary>
	public event Action BeforeLethalPlayerDamage;

	public Transform ShipPartContainer;
	/// <summary>
	/// Euler angles written to the rotation every frame in Update, overriding any other rotation.
	/// </summary>
	public Vector3 StaticRotation;
	public Prefetchable Explosion;

	public MissileLauncher missileLauncher;
	public Weapon MachineGun;
	public Bomb_Bomb Bomb;
	public LaserStorm LaserStorm;
	/// <summary>
	/// The object last handed to SetMGWeapon; replacing it returns the old one to the pool.
	/// </summary>
	private GameObject mgWeapon;
	public Prefetchable IonStorm;
	public Prefetchable Shield;

	private Destructible destructible;
	public Destructible Destructible
	{
		get
		{
			return this.destructible;
		}
	}
	public MissileLauncher MissileLauncher
	{
		get
		{
			return this.missileLauncher;
		}
	}

	private aldetor.util.CachedCamera cachedCamera = new aldetor.util.CachedCamera();
	/// <summary>
	/// Replaced in Start by the world x where the viewport point at 75% width meets the ground
	/// plane.
	/// </summary>
	private float maxRight = 19;

	private Enemy selectedEnemy;
	private Vector3 velocity;
	/// <summary>
	/// Reference point for the nearest-enemy search in Update; Reset puts it back at the origin.
	/// </summary>
	private Vector3 lastEnemyPosition;

	public bool IsAlive
	{
		get
		{
			return destructible.IsAlive;
		}
	}
	private void Awake()
	{
		this.destructible = GetComponent<Destructible>();
	}

	public void SetInvincibleMode(bool _on)
	{
		this.destructible.SetInvincible(_on);
	}

	public void onObjectReleased(GameObject _releasedObject)
	{
		// Every handler that Reset attached is removed here, so a reused ship is not hooked up
		// twice.
		ShipManager.Instance.ShipPropertyUpgraded -= this.onShipPropertyUpgraded;
		ShipManager.Instance.ShipBoostChanged -= this.onBoostsUpdated;
		BoostManager.Instance.BoostsUpdated -= this.onBoostsUpdated;
		// The pooled ship goes back to the origin, so its next use starts from there.
		this.transform.position = Vector3.zero;
		this.destructible.BeforeLethalDamage -= this.onBeforeLethalDamage;
		this.destructible.Died -= this.onPlayerDied;
	}

	/// <summary>
	/// Only the singleton events are removed here; the Destructible handlers belong to a component
	/// on this same GameObject.
	/// </summary>
	void OnDestroy()
	{
		ShipManager.Instance.ShipPropertyUpgraded -= this.onShipPropertyUpgraded;
		ShipManager.Instance.ShipBoostChanged -= this.onBoostsUpdated;
		BoostManager.Instance.BoostsUpdated -= this.onBoostsUpdated;
	}

	/// <summary>
	/// Runs after Awake each time the ship is put to use. It pushes all four property groups into
	/// the weapons and hull before subscribing. Each call adds the handlers again, so a second call
	/// without a release in between makes them fire twice.
	/// </summary>
	public void Reset()
	{
		this.lastEnemyPosition = Vector3.zero;

		this.onShipPropertyUpgraded(ShipPropertyType.Missile);
		this.onShipPropertyUpgraded(ShipPropertyType.Hull);
		this.onShipPropertyUpgraded(ShipPropertyType.MachineGun);
		this.onShipPropertyUpgraded(ShipPropertyType.Abilities);

		ShipManager.Instance.ShipPropertyUpgraded += this.onShipPropertyUpgraded;
		ShipManager.Instance.ShipBoostChanged += this.onBoostsUpdated;
		BoostManager.Instance.BoostsUpdated += this.onBoostsUpdated;

        destructible.Died += onPlayerDied;
		destructible.BeforeLethalDamage += onBeforeLethalDamage;
	}

	private void onBeforeLethalDamage(Destructible _destructible)
	{
		if(BeforeLethalPlayerDamage != null)
		    BeforeLethalPlayerDamage.Invoke();
	}

	private void onBoostsUpdated()
	{
		onShipPropertyUpgraded(ShipPropertyType.Missile);
		onShipPropertyUpgraded(ShipPropertyType.Hull);
		onShipPropertyUpgraded(ShipPropertyType.MachineGun);
		onShipPropertyUpgraded(ShipPropertyType.Abilities);
	}


	/// <summary>
	/// Detaches the upgrade and death handlers, spawns the explosion at the ship's local position
	/// and rotation, then returns the ship to the pool.
	/// </summary>
	private void onPlayerDied(Destructible _destructible)
	{
		ShipManager.Instance.ShipPropertyUpgraded -= onShipPropertyUpgraded;
        destructible.Died -= onPlayerDied;

		PooledObjectManager.Instance.GetObject(this.Explosion, this.transform.localPosition, this.transform.rotation);

		PooledObjectManager.Instance.ReleaseObject(this.gameObject);
	}

	/// <summary>
	/// Each property type has its own independent block, so one call updates one group. Damage and
	/// health go through BoostHelper on the ShipManager value, and crit stats are boosted from each
	/// weapon's own defaults.
	/// </summary>
	private void onShipPropertyUpgraded(aldetor.ShipPropertyType _shipPropertyType)
	{
		if (_shipPropertyType == aldetor.ShipPropertyType.Missile)
		{
			if (this.missileLauncher != null)
			{
                double val = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Missile);
                double boostedValue = aldetor.BoostHelper.CalculateBoostedValue(val, aldetor.BoostQueryType.MissileDamage);
                missileLauncher.SetDamge(boostedValue);

                double critChance = aldetor.BoostHelper.CalculateBoostedValue(missileLauncher.GetDefaultCritChance(), aldetor.BoostQueryType.MissileCritChance);
                double critFfactor = aldetor.BoostHelper.CalculateBoostedValue(missileLauncher.GetDefaultCritFactor(), aldetor.BoostQueryType.MissileCritFactor);
                missileLauncher.SetCritStats(critChance, critFfactor);
                // The launcher is flagged only while a temporary missile damage boost exists.
                missileLauncher.SetBoostActive(aldetor.BoostManager.Instance.HasTemporaryBoost(aldetor.BoostQueryType.MissileDamage));
			}
		}

		if (_shipPropertyType == aldetor.ShipPropertyType.Hull)
        {
			double health = ShipManager.Instance.GetShipPropertyValue(aldetor.ShipPropertyType.Hull);
            double boostedHealth = aldetor.BoostHelper.CalculateBoostedValue(health, aldetor.BoostQueryType.Hull);
			this.destructible.SetMaxHealth(boostedHealth);
		}

		if (_shipPropertyType == aldetor.ShipPropertyType.MachineGun)
		{
            // A locked machine gun is switched off instead of configured.
            if (ShipManager.Instance.IsShipPropertyUnlocked(ShipPropertyType.MachineGun))
            {
                double dps = ShipManager.Instance.GetShipPropertyValue(aldetor.ShipPropertyType.MachineGun);
                double boostedDps = aldetor.BoostHelper.CalculateBoostedValue(dps, aldetor.BoostQueryType.MachineGunDamage);
                // Boosting a base of 1 yields a pure speed multiplier.
                double booestedSpeed = aldetor.BoostHelper.CalculateBoostedValue(1, aldetor.BoostQueryType.MachineGunSpeed);
                bool isBoosted = aldetor.BoostManager.Instance.HasTemporaryBoost(aldetor.BoostQueryType.MachineGunSpeed) || aldetor.BoostManager.Instance.HasTemporaryBoost(aldetor.BoostQueryType.MachineGunDamage);
                this.MachineGun.SetSpeedFactor(booestedSpeed);
                this.MachineGun.SetDPS(boostedDps);
                this.MachineGun.SetBoost(isBoosted);

                double critChance = aldetor.BoostHelper.CalculateBoostedValue(this.MachineGun.GetDefaultCritChance(), aldetor.BoostQueryType.MachineGunCritChance);
                double critFfactor = aldetor.BoostHelper.CalculateBoostedValue(this.MachineGun.GetDefaultCritFactor(), aldetor.BoostQueryType.MachineGunCritFactor);
                this.MachineGun.SetCritStats(critChance, critFfactor);
                this.MachineGun.ActivateWeapon();
            }
            else
            {
                this.MachineGun.DeactivateWeapon();
            }
		}

		if (_shipPropertyType == aldetor.ShipPropertyType.Abilities)
			 {
			// currently we hav no "per use" modifications for our abilities
		}
	}

	void Start()
	{
		// Viewport point (0.75, 0) lies on the bottom edge at three quarters of the width; its ray
		// meets the y = 0 plane, and the x of that point becomes maxRight.
		Ray ray = this.cachedCamera.Main.ViewportPointToRay(new Vector3(0.75f, 0, 0));

		Plane playerPlane = new Plane(Vector3.up, Vector3.zero);

		float hit = 0f;
		playerPlane.Raycast(ray, out hit);
		Vector3 hitPos = ray.GetPoint(hit);
		this.maxRight = hitPos.x;
	}

	public void SetMGWeapon(GameObject _obj)
	{
		if (this.mgWeapon != null)
		{
			PooledObjectManager.Instance.ReleaseObject(this.mgWeapon);
			this.mgWeapon = null;
		}

		// Passing false keeps the weapon's local position, rotation and scale, so it is placed
		// relative to the ship.
		_obj.transform.SetParent(this.transform, false);
		this.mgWeapon = _obj;
	}

	public void DeactivatWeapons()
	{
		if (this.MachineGun != null)
		{
			// GetComponentsInChildren includes the MachineGun's own Weapon as well as nested ones.
			Weapon[] weapons = this.MachineGun.GetComponentsInChildren<Weapon>();
			for (int i = 0; i < weapons.Length; i++)
			{
				weapons[i].DeactivateWeapon();
			}
		}

	}

	public void ActivateWeapons()
	{
		// Weapons are switched on only when the machine gun is unlocked, as in
		// onShipPropertyUpgraded.
		if (this.MachineGun != null && ShipManager.Instance.IsShipPropertyUnlocked(ShipPropertyType.MachineGun))
		{
			Weapon[] weapons = this.MachineGun.GetComponentsInChildren<Weapon>();
			for (int i = 0; i < weapons.Length; i++)
			{
				weapons[i].ActivateWeapon();
			}
		}
	}


	void Update()
	{
		// A new target is searched for when the current one is missing, not selectable or
		// targetable, inactive, or outside the camera view.
		if (this.selectedEnemy == null || !this.selectedEnemy.IsSelectable
		    || !this.selectedEnemy.IsPlayerTargetable || !this.selectedEnemy.gameObject.activeInHierarchy
		    || !aldetor.util.GameUtil.IsVisible(this.cachedCamera.Main, this.selectedEnemy.Position))
		{
			this.selectedEnemy = EnemyManager.Instance.GetNearestEnemy(this.lastEnemyPosition);
            // If no enemy is found, the machine gun keeps its previous target.
            if (this.selectedEnemy != null)
            {
                Destructible e = this.selectedEnemy.GetComponent<Destructible>();
                this.MachineGun.SetTarget(e);
            }

		}

		this.transform.rotation = Quaternion.Euler(this.StaticRotation);
	}
}
}
