/*
 * Builds the player ship from the pool and fits it with the ship parts and colour styles assigned
 * in ShipManager. EnsurePlayerShipAssets loads the part materials into AssetCache and then calls
 * back, after which CreatePlayerShip can attach each part and apply its material.
 * DestroyPlayerShip returns the parts and the ship to the pool.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace aldetor
{
public class PlayerShipHelper
{
    public PlayerShipHelper()
	{
	}

	#region create and load assets for player ship

	/// <summary>
	/// Collects one material reference per part type that has a config, using the assigned colour
	/// style and falling back to the part's default style when that style has no material.
	/// </summary>
	private static List<IWeakReference> GetShipAssets()
	{
		List<IWeakReference> assetReferenceList = new List<IWeakReference>();
        
		foreach (aldetor.config.ShipPartType shipPartType in Enum.GetValues(typeof(aldetor.config.ShipPartType)))
		{
			string assignedPartId = ShipManager.Instance.GetAssignedShipPart(shipPartType);
			var partConfig = ShipPartManager.Instance.GetById(assignedPartId);

			if (partConfig != null)
			{
				var styleType = ShipManager.Instance.GetAssignedColorStyle(shipPartType);
				var material = partConfig.ColorMapping.GetMaterial(styleType);
				if (material == null)
				{
					material = partConfig.ColorMapping.GetMaterial(partConfig.DefaultStyle);
				}

				assetReferenceList.Add(material);
			}
		}
		return assetReferenceList;
	}
	private static GameObject GetShipPart(aldetor.config.ShipPartType _type)
	{
		string assignedPartId = ShipManager.Instance.GetAssignedShipPart(_type);
		var partConfig = ShipPartManager.Instance.GetById(assignedPartId);

		if (partConfig == null)
			return null;

		var styleType = ShipManager.Instance.GetAssignedColorStyle(_type);

		var partPrefab = partConfig.Prefab;
		// A part config without a prefab falls back to the prefetchable of the type's default
		// part; if that is missing too, no part is created.
		if (partPrefab == null)
		{
			var defaultPartId = ShipPartManager.Instance.GetDefaultPartId(_type);
			partPrefab = ShipPartManager.Instance.GetPrefetchable(defaultPartId);
		}

		if (partPrefab == null)
			return null;

		var shipPart = PooledObjectManager.Instance.GetObject(partPrefab, partPrefab.transform.position, partPrefab.transform.rotation);


		MeshRenderer renderer = shipPart.GetComponent<MeshRenderer>();
		if (renderer)
		{
		    var materialReference = partConfig.ColorMapping.GetMaterial(styleType);
            if (materialReference == null)
            {
                materialReference = partConfig.ColorMapping.GetMaterial(partConfig.DefaultStyle); 
            }

            // The material is applied once AssetCache has it, and the renderer is checked again
            // inside the callback because the part may have been destroyed by then. Disabling the
            // keyword changes the shared material for every renderer that uses it.
            AssetCache.Instance.Ensure(materialReference, () =>
			{
				if (renderer)
				{
					Material material = AssetCache.Instance.GetObject<Material>(materialReference);
					material.DisableKeyword("AMBIENT_ON");
					renderer.sharedMaterial = material;
				}

			});
		}

		return shipPart;
	}

	public static void EnsurePlayerShipAssets(Action _callback)
	{
		List<IWeakReference> shipAssets = GetShipAssets();
		AssetCache.Instance.Ensure(shipAssets, _callback);		
	}

	#endregion

	public static PlayerShip CreatePlayerShip()
	{
		aldetor.config.PlayerShipConfig shipConfig = ShipManager.Instance.ShipConfig;
		GameObject shipPrefab = PooledObjectManager.Instance.GetObject(shipConfig.Prefab);
		PlayerShip playerShip = shipPrefab.GetComponent<PlayerShip>();

		foreach (aldetor.config.ShipPartType type in Enum.GetValues(typeof(aldetor.config.ShipPartType)))
		{
			GameObject shipPart = GetShipPart(type);
			if (shipPart != null)
			{
				shipPart.transform.SetParent(playerShip.ShipPartContainer, false);
			}
		}

		// Ability state is reset for every newly created ship.
		aldetor.config.AbilityManager.Instance.ResetAbilities();

		return playerShip;
	}

	public static void DestroyPlayerShip(PlayerShip _ship)
	{
		// Each part in ShipPartContainer is released to the pool before the ship itself.
		for (int i = 0; i < _ship.ShipPartContainer.childCount; i++)
		{
			Transform childTransform = _ship.ShipPartContainer.GetChild(i);
			PooledObjectManager.Instance.ReleaseObject(childTransform.gameObject);
		}
		PooledObjectManager.Instance.ReleaseObject(_ship.gameObject);
	}

	public static PlayerShip PlayerShip
	{
		get
		{
            // An event level context takes precedence over the regular level context; the result
            // is null when neither exists.
            if (EventLevelContext.Instance != null)
                return EventLevelContext.Instance.PlayerShip;

		    if (LevelContext.Instance != null)
		        return LevelContext.Instance.PlayerShip;

		    return null;
		}
	}
}
}
