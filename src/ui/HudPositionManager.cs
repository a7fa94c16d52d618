using System.Collections.Generic;
using UnityEngine;

namespace aldetor.ui {
    /// <summary>
    /// This class simplifies things by game other scripts to get hold of particle effect spawn points
    /// and thus spawn objects to certain game positions (like the player's ship)
    /// For the context where the spawn points are necessary, @see HudUI_VisualHelpers
    /// </summary>
    public class HudPositionManager {
        /// <summary>
        /// Lazily created singleton, not a MonoBehaviour; it outlives scenes and keeps entries
        /// until getObject or Unregister drops them.
        /// </summary>
        private static HudPositionManager instance;

        /// <summary>
        /// Outstanding PushToTop calls per type; a key exists only while its count is at least one.
        /// </summary>
        private Dictionary<HudPositionHelper.Type, int> referenceCounts = new Dictionary<HudPositionHelper.Type, int>();
        private Dictionary<HudPositionHelper.Type, GameObject> positions = new Dictionary<HudPositionHelper.Type, GameObject>();
        private HashSet<HudPositionHelper.Type> reparented = new HashSet<HudPositionHelper.Type>();

        public static HudPositionManager Instance {
            get {
                if (instance == null) {
                    instance = new HudPositionManager();
                }

                return instance;
            }
        }
        
        /// <summary>
        /// Parents the given header to the Hud Particle Manager which will enable to exceed the boundaries of canvases and displatch
        /// particles above the GUI Layer in ModuleInventory.
        /// </summary>
        public void PushToTop(HudPositionHelper.Type _type) {
            // Only the first push reparents; later pushes just count, so overlapping effects share
            // a single move. The count is added even when no helper was found, so pops still
            // balance.
            if (!referenceCounts.ContainsKey(_type)) {
                if (ChangeParent(_type, HudParticleManager.Instance.gameObject.transform)) reparented.Add(_type);
                referenceCounts.Add(_type, 1);
            } else {
                referenceCounts[_type]++;
            }
        }

        /// <summary>
        /// Parents the given header back to its original parent.
        /// </summary>
        public void PopFromTop(HudPositionHelper.Type _type, bool _pulse) {
            // With a pulse, the decrement waits for the pulse to end. Pulse calls nothing back
            // when the type has no live helper, so in that case the pop is done at once.
            if (_pulse && Exists(_type)) {
                Pulse(_type, () => {
                    // Pops with no matching push are ignored.
                    if (referenceCounts.ContainsKey(_type)) {
                        referenceCounts[_type]--;
                        // The parent is restored only when the last outstanding push is popped.
                        if (referenceCounts[_type] == 0) {
                            referenceCounts.Remove(_type);
                            if (reparented.Remove(_type)) RestoreOldParent(_type);
                        }
                    }
                });
            } else {
                if (referenceCounts.ContainsKey(_type)) {
                    referenceCounts[_type]--;
                    if (referenceCounts[_type] == 0) {
                        referenceCounts.Remove(_type);
                        if (reparented.Remove(_type)) RestoreOldParent(_type);
                    }
                }
            }
        }

        /// <summary>
        /// Access an object positionable on the HUD by game with the given type.
        /// Check if game object is not null before using.
        /// </summary>
        private GameObject getObject(HudPositionHelper.Type _type) {
            if (positions.ContainsKey(_type)) {
                // Unity's bool check also catches destroyed objects. Destroyed or inactive entries
                // are removed, so an object that was only hidden is not found again until it
                // registers anew, which its helper does only in Start.
                if (positions[_type] && positions[_type].activeInHierarchy) {
                    return positions[_type];
                } else {
                    positions.Remove(_type);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets requested type's monobehaviour
        /// </summary>
        public T GetComponent<T>(HudPositionHelper.Type _type) where T : MonoBehaviour {
            GameObject go = getObject(_type);
            if (go != null) {
                return go.GetComponent<T>();
            }
            
            return null;
        }

        /// <summary>
        /// Asks the HudPositionHelper attached to the HUD element to change its parent 
        /// </summary>
        private bool ChangeParent(HudPositionHelper.Type _type, Transform _newParent) {
            // Returns false and changes nothing when no live, active object is registered for the
            // type.
            HudPositionHelper helper = GetComponent<HudPositionHelper>(_type);
            if (helper != null) {
                helper.ChangeParent(_newParent);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Performs restoring the parent of the HUD element, so that its position will be restored
        /// on the HUD as well
        /// </summary>
        private bool RestoreOldParent(HudPositionHelper.Type _type) {
            HudPositionHelper helper = GetComponent<HudPositionHelper>(_type);
            if (helper != null) {
                helper.RestoreOldParent();
                return true;
            }
            return false;
        }

        public void Pulse(HudPositionHelper.Type _type, System.Action _callback) {
            var helper = GetComponent<HudPositionHelper>(_type);
            if (helper != null) {
                helper.Pulse(_callback);
            }
        }

        /// <summary>
        /// Returns the position of particle spawn point/weapon icon. 
        /// </summary>
        public bool GetPosition(HudPositionHelper.Type _type, out Vector3 _pos) {
            GameObject go = getObject(_type);
            if (go != null) {
                HudPositionHelper helper = go.GetComponent<HudPositionHelper>();
                // TargetPosition takes precedence; otherwise the object's own position is used.
                // Both cases return true.
                if (helper != null && helper.TargetPosition != null) {
                    _pos = helper.TargetPosition.position;
                    return true;
                }
                _pos = go.transform.position;
                return true;
            }

            // Zero with false when the type is absent, destroyed or inactive.
            _pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// This method is required, because sometimes scripts querry the particle spawn point,
        /// but it simply doesn't exist in the game (e.g. frist time player visits research POI,
        /// no weapons exist until on POI).
        /// </summary>
        /// <param name="_type"></param>
        /// <returns></returns>
        public bool Exists(HudPositionHelper.Type _type) {
            // Same lookup rule as getObject, so an inactive entry is also removed by this check.
            GameObject go = getObject(_type);
            return go != null;
        }

        /// <summary>
        /// Registers one of the particle objects, those will be the targets of the weapon projectiles
        /// from the spaceship.
        /// Invoked by HUDD_UI helper when the object is activated, which means once the HUD UI gets loaded
        /// (after Normalservice instantiation)
        /// </summary>
        public void Register(HudPositionHelper.Type _type, GameObject _obj) {
            // A later registration replaces the earlier object; Unregister of the replaced object
            // then leaves the type alone.
            if (!positions.ContainsKey(_type)) {
                positions.Add(_type, _obj);
            } else {
                positions[_type] = _obj;
            }
        }

        /// <summary>
        /// Unregisters a particle spawn object
        /// </summary>
        public void Unregister(GameObject _obj) {
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            List<HudPositionHelper.Type> toDestroy = new List<HudPositionHelper.Type>();
            foreach (var kvp in positions) {
                if (kvp.Value == _obj) {
                    toDestroy.Add(kvp.Key);
                }
            }

            for (int i = 0; i < toDestroy.Count; i++) {
                positions.Remove(toDestroy[i]);
            }
        }
    }
}
