/*
 * Marks a prefab as poolable: Id selects its pool, and Destroyable decides what release does.
 */
using UnityEngine;

namespace aldetor{
    [DisallowMultipleComponent()]
    public class Prefetchable : MonoBehaviour, HasUUID {
        public bool Destroyable;

        [UUIDAttribute()]
        public string Id;

        public string GetUUID(){
            return Id;
        }
    }
}
