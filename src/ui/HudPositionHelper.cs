using UnityEngine;

namespace aldetor.ui {
    /// <summary>
    /// This script is on prefab that flies from ship to HUD icon
    /// </summary>
    public class HudPositionHelper : MonoBehaviour {
        /// <summary>
        /// Key into HudPositionManager; only one object per type is kept, and a later registration
        /// replaces an earlier one.
        /// </summary>
        public enum Type {
            [Tooltip("Spawn point gameobject's position determines the position around which the credit coin particles spawn")] CreditsIcon = 0,

            CreditsUI,
            BoosterButton,
            CrystalIcon,
            CrystalUI,
            GameMenuButton,
            GameMenuIcon,
            TechButton,
            DarkMatterIcon,
            DarkMatterUI,
            InventoryButton,
            AdvancedTokenIcon,
            EliteTokenIcon,
            AdvancedTokenUI,
            EliteTokeUI,
            HalloweenUI,
            FriendsTokenIcon,
            FriendsTokenUI,
            EventBossXP,
            Christmas2017UI,
            Birthday2018UI,
            HalloweenRerollUI,
            StPatrick2018UI,
            ResearchUI,
            ChestsUI,
            EventUI,
            ShipUI
        }

        public Type HudType;

        [Tooltip("Some objects just don't have highlights and there's where we need the highlight transform")]
        public Highlight Highlight;

        /// <summary>
        /// When set, HudPositionManager.GetPosition returns this transform's position instead of
        /// the object's own.
        /// </summary>
        public Transform TargetPosition;

        private Transform oldParent;
        private int oldSiblingIdx;

        #region PARTICLE SPAWNING

        /// <summary>
        /// Assigns this game object as the spawn point of particles.
        /// </summary>
        private void Start() {
            // Registered in Start, so queries find this object only after Start has run.
            HudPositionManager.Instance.Register(HudType, gameObject);
        }

        private void OnDestroy() {
            // Removes every type still mapped to this object.
            HudPositionManager.Instance.Unregister(gameObject);
        }
        #endregion

        #region HUD PARENTING

        /// <summary>
        /// This function reparents the game object from which the particles are being spawned,
        /// so that the particles can be flown into the UI. This is for cases when there is no environment / custom
        /// spawn point, but the spawner object is the UI itself.
        /// It remembers the object's previous parent, so it can restore the parenting when the particle streaming is over.
        /// This must be called prior to starting the particle coin streams.
        /// </summary>
        public void ChangeParent(Transform _newParent) {
            // Only one previous parent is stored; a second call before RestoreOldParent would
            // overwrite it with the temporary parent. HudPositionManager calls this once per type
            // until its count drops to zero.
            oldParent = transform.parent;
            oldSiblingIdx = transform.GetSiblingIndex();
            // World position kept so the element does not jump on screen when moved.
            transform.SetParent(_newParent, true);
        }

        /// <summary>
        /// If the spawner is a UI element, its parenting shall be changed
        /// </summary>
        public void RestoreOldParent() {
            transform.SetParent(oldParent, true);
            // Sibling index restored so draw order among siblings matches the state before the
            // move.
            transform.SetSiblingIndex(oldSiblingIdx);
        }

        /// <summary>
        /// Plays the pulse anim and invokes our callback after it's done
        /// </summary>
        /// <param name="_callback"></param>
        public void Pulse(System.Action _callback) {
            // Without a Highlight the callback runs immediately, so the caller is always called
            // back.
            if (Highlight != null) {
                Highlight.Pulse(_callback);
            } else {
                _callback();
            }
        }
        #endregion
    }
}
