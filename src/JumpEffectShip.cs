/*
 * Assembles the currently assigned ship parts as pooled objects under Container and gives each
 * mesh the material of its assigned color style. Initialize first waits for AssetCache to load the
 * materials of every part type that has a configured part. Only then does it build the ship and
 * call the caller back. AssignPart can also be called on its own, and then waits for its single
 * material before applying it.
 */
using UnityEngine;
using aldetor.config;
using System;
using System.Collections.Generic;

namespace aldetor
{
    public class JumpEffectShip : MonoBehaviour
    {
        public Transform Container;

        /// <summary>
        /// Part types whose assigned id has no config are skipped, so the cache wait covers only
        /// materials that belong to existing parts.
        /// </summary>
        public void Initialize(Action _callback)
        {
            List<IWeakReference> references = new List<IWeakReference>();
            foreach (ShipPartType type in Enum.GetValues(typeof(ShipPartType)))
            {
                string assignedPart = ShipManager.Instance.GetAssignedShipPart(type);
                ShipPartConfig partCfg = ShipPartManager.Instance.GetById(assignedPart);
                if (partCfg != null)
                {
                    ShipColorStyle colorStyle = ShipManager.Instance.GetAssignedColorStyle(type);
                    var matRef = partCfg.ColorMapping.GetMaterial(colorStyle);
                    references.Add(matRef);
                }
            }
            // The ship is built inside the completion callback so the materials are already cached
            // when AssignPart asks for them, and the caller's callback runs after the parts are
            // placed.
            AssetCache.Instance.Ensure(references, () =>
            {
                initShip();
                _callback();
            });
        }

        public void AssignPart(string _id)
        {
            ShipPartConfig cfg = ShipPartManager.Instance.GetById(_id);
            if (cfg == null)
                return;
            ShipPartType type = cfg.Type;

            var partRef = cfg.Prefab;
            if (partRef)
            {
                GameObject goInstance = PooledObjectManager.Instance.GetObject(partRef);
                goInstance.transform.SetParent(null, false);

                goInstance.transform.SetParent(Container, false);

                // The local pose is reset so the part sits at Container's origin, whatever
                // position or rotation the pooled instance kept from earlier use.
                goInstance.transform.localPosition = Vector3.zero;
                goInstance.transform.localRotation = Quaternion.identity;

                WeakMaterialReference weakMaterial = null;
                ShipColorStyle colorStyle = ShipManager.Instance.GetAssignedColorStyle(type);
                weakMaterial = cfg.ColorMapping.GetMaterial(colorStyle);

                MeshRenderer renderer = goInstance.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    AssetCache.Instance.Ensure(weakMaterial, () =>
                    {
                        // The renderer is checked again because the material load can finish after
                        // the part object has been destroyed, and a destroyed Unity object
                        // compares false.
                        if (renderer)
                        {
                            Material sharedMaterial = AssetCache.Instance.GetObject<Material>(weakMaterial);
                            sharedMaterial.EnableKeyword("AMBIENT_ON"); // enable ambient effect until actual lighting and reflection probes are not used
                            renderer.sharedMaterial = sharedMaterial;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Places the cockpit, jet and wing parts, in that order, from ShipManager's current
        /// assignment.
        /// </summary>
        private void initShip()
        {
            AssignPart(ShipManager.Instance.GetAssignedShipPart(ShipPartType.Cockpit));
            AssignPart(ShipManager.Instance.GetAssignedShipPart(ShipPartType.Jet));
            AssignPart(ShipManager.Instance.GetAssignedShipPart(ShipPartType.Wing));
        }
    }
}
