/*
 * Keeps at most one pooled HUD object for a boss event, parented under this transform, and exposes
 * the last-awakened component statically. SetChild returns any previous object to the pool first;
 * RemoveChild hands it back unreleased, so the caller owns it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class BossEventHudUI : MonoBehaviour {
        static BossEventHudUI instance;
        public static BossEventHudUI Instance { get { return instance; } }

        private GameObject childObject;
        private string currentEventId;
        public string CurrentEventId { get { return currentEventId; } }

        private void Awake() {
            instance = this;
        }

        private void OnDestroy() {
            if (childObject != null) {
                PooledObjectManager.Instance.ReleaseObject(childObject);
                childObject = null;
            }
            // Clears the static reference only if it still points here, so a newer component's
            // Awake isn't undone.
            if (instance != null && instance.GetInstanceID() == GetInstanceID()) {
                instance = null;
            }
        }

        public void SetChild(string _id, GameObject _obj) {
            if (childObject != null) {
                PooledObjectManager.Instance.ReleaseObject(childObject);
                childObject = null;
            }
            childObject = _obj;
            // Passing false keeps local transform values instead of world position.
            childObject.transform.SetParent(this.transform, false);
            childObject.transform.localPosition = Vector3.zero;
            currentEventId = _id;
        }

        public GameObject RemoveChild() {
            currentEventId = null;
            var tmp = childObject;
            childObject = null;
            return tmp;
        }
    }
}
