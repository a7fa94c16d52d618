/*
 * Exposes the prefabs, with counts, that an object needs prefetched.
 */
using UnityEngine;

namespace aldetor {
    public interface IPrefetchRequired {
        PrefetchInfo[] RequiredPrefetchables {
            get;
        }
    }
}
