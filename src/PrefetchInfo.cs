/*
 * Pairs a Prefetchable prefab with how many instances to prefetch.
 */
using UnityEngine;

namespace aldetor {
    public struct PrefetchInfo {
        public Prefetchable Prefab;
        public int Count;
    }
}
