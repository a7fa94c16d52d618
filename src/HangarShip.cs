/*
 * Shows one ship part per part type inside Container, taking part objects from the object pool and
 * styling them with a material chosen by the color style. AssignPartAndColor waits for AssetCache
 * to have the material, then in the callback swaps the part for that type if a different part id
 * is given, and sets the renderer's material. assignedParts maps each type to its live object and
 * config, so repeated calls with the same part only restyle it.
 */
using System.Collections.Generic;
using UnityEngine;
using aldetor;
using System;
using aldetor.config;

namespace aldetor
{
    public class HangarShip : MonoBehaviour 
    {
    	public Transform Container;

    	public class AssignedPartData
    	{
    		public aldetor.config.ShipPartConfig Config;
    		public GameObject GameObject;
    	}
    	readonly Dictionary<aldetor.config.ShipPartType, AssignedPartData> assignedParts =
    		new Dictionary<aldetor.config.ShipPartType, AssignedPartData> ();
    	

    	public void AssignPartAndColor( aldetor.config.ShipPartConfig _part, aldetor.config.ShipColorStyleConfig _color )
    	{
            WeakMaterialReference materialReference = _part.ColorMapping.GetMaterial(_color.Style);
            AssetCache.Instance.Ensure(materialReference, () => {
                ShipPartType type = _part.Type;

                // check if part already assigned. if not, create a new one and assign it
                if (!assignedParts.ContainsKey(type) || (assignedParts[type].Config.Id != _part.Id))
                {
                    // A different Id for an occupied type returns the old object to the pool
                    // first; the same Id skips this whole block and keeps the existing object.
                    if (assignedParts.ContainsKey(type))
                    {
                        GameObject go = assignedParts[type].GameObject;
                        PooledObjectManager.Instance.ReleaseObject(go);
                        assignedParts.Remove(type);
                    }

                    // When the part has no Prefab, the type is left without an entry and the
                    // styling step below does nothing.
                    Prefetchable prefabObject = _part.Prefab;
                    if (prefabObject)
                    {
                        GameObject gameObject = PooledObjectManager.Instance.GetObject(prefabObject);
                        // Clearing the parent and then setting Container, both with
                        // worldPositionStays false, and then zeroing local position and rotation
                        // places a reused pooled object at the container's origin.
                        gameObject.transform.SetParent(null, false);
                        gameObject.transform.SetParent(Container, false);
                        gameObject.transform.localPosition = Vector3.zero;
                        gameObject.transform.localRotation = Quaternion.identity;
                        AssignedPartData data = new AssignedPartData();
                        data.GameObject = gameObject;
                        data.Config = _part;
                        assignedParts.Add(type, data);
                    }
                }

                // style
                if (assignedParts.ContainsKey(type))
                {
                    GameObject gameObject = assignedParts[type].GameObject;

                    MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();

                    Material materialInstance = AssetCache.Instance.GetObject<Material>(materialReference);
                    materialInstance.EnableKeyword("AMBIENT_ON");
                    renderer.sharedMaterial = materialInstance;
                }
            });
    	}
    }
}
