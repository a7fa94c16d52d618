/*
 * Builds the 3D ship shown on the game menu. On Awake it resolves the "3d_UI" layer and then
 * spawns the assigned cockpit, jet and wing parts. Each part comes from the object pool and is
 * placed at the origin of ShipContainer. Its material is picked from the color style assigned to
 * that part type, and the part's whole hierarchy is moved onto the resolved layer.
 */
using aldetor.config;
using UnityEngine;

namespace aldetor {
    /// <summary>
    /// GameMenu 3d ship. Loads ship parts and sets color style.
    /// </summary>
    public class GameMenuShip : MonoBehaviour, IPoolingAware {
        public Transform ShipContainer;
        public Camera Camera;

        private int layer;

        /// <summary>
        /// Setup layer and instance ship.
        /// </summary>
        private void Awake() {
            // The layer index has to be resolved before initShip runs, because AssignPart copies
            // it onto every spawned part; NameToLayer returns -1 when no layer has that name.
            layer = LayerMask.NameToLayer("3d_UI");
            initShip();
        }

        public void AssignPart(string _id) {
            // load new part
            aldetor.config.ShipPartConfig partCfg = ShipPartManager.Instance.GetById(_id);
            if (partCfg == null)
                return;
            ShipPartType type = partCfg.Type;
            Prefetchable prefab = partCfg.Prefab;
            if (prefab) {
                GameObject spawnedPrefab = PooledObjectManager.Instance.GetObject(prefab);

                // Both reparent calls keep local values rather than the world pose; local position
                // and rotation are then zeroed so every part sits at the container origin.
                spawnedPrefab.transform.SetParent(null, false);
                spawnedPrefab.transform.SetParent(ShipContainer, false);
                spawnedPrefab.transform.localPosition = Vector3.zero;
                spawnedPrefab.transform.localRotation = Quaternion.identity;

                WeakMaterialReference materialReference = null;
                ShipColorStyle colorStyle = ShipManager.Instance.GetAssignedColorStyle(type);
                materialReference = partCfg.ColorMapping.GetMaterial(colorStyle);

                //Layer update and color style assignment      
                MeshRenderer renderer = spawnedPrefab.GetComponent<MeshRenderer>();
                if (renderer != null) {
                    // The material is set inside Ensure's callback, which may run later; the check
                    // on renderer skips the assignment if the part has been destroyed by then.
                    // Only a MeshRenderer on the part's root object gets the material.
                    AssetCache.Instance.Ensure(materialReference, () => {
                        if (renderer) {
                            var mat = AssetCache.Instance.GetObject<Material>(materialReference);
                            mat.EnableKeyword("AMBIENT_ON");
                            renderer.sharedMaterial = mat;
                        }
                    });
                }

                changeLayer(spawnedPrefab, layer);
            }
        }

        /// <summary>
        /// Recurses depth first, so grandchildren and deeper descendants also get the layer.
        /// </summary>
        private void changeLayer(GameObject _go, int _layer) {
            _go.layer = _layer;

            for (int i = 0; i < _go.transform.childCount; i++) {
                changeLayer(_go.transform.GetChild(i).gameObject, _layer);
            }
        }

        private void initShip() {
            AssignPart(ShipManager.Instance.GetAssignedShipPart(ShipPartType.Cockpit));
            AssignPart(ShipManager.Instance.GetAssignedShipPart(ShipPartType.Jet));
            AssignPart(ShipManager.Instance.GetAssignedShipPart(ShipPartType.Wing));
        }

        public void onObjectReleased(GameObject _releasedObject) {
        }

        public void Reset() {
        }
    }
}
