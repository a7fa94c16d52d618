// Stand-in for Unity's Physics ray queries: a ray is tested against the shapes of the enabled colliders on active objects
// (by layer mask; triggers count, as with Unity's default queriesHitTriggers). No bodies move and nothing collides.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = castAll(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        // Every collider along the ray, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return castAll(ray, maxDistance, layerMask).ToArray();
        }

        private static List<RaycastHit> castAll(Ray ray, float maxDistance, int layerMask)
        {
            List<KeyValuePair<float, RaycastHit>> found = new List<KeyValuePair<float, RaycastHit>>();
            foreach (GameObject go in Engine.GameObjects)
            {
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (c == null || !c.enabled)
                    {
                        continue;
                    }
                    if (c.RaycastShape(ray, maxDistance, out float distance, out Vector3 normal))
                    {
                        RaycastHit hit = new RaycastHit();
                        hit.point = ray.GetPoint(distance);
                        hit.normal = normal;
                        hit.distance = distance;
                        hit = withCollider(hit, c);
                        found.Add(new KeyValuePair<float, RaycastHit>(distance, hit));
                    }
                }
            }
            // A stable sort, so equal distances keep the objects' order and runs repeat.
            List<RaycastHit> sorted = new List<RaycastHit>();
            foreach (KeyValuePair<float, RaycastHit> pair in System.Linq.Enumerable.OrderBy(found, p => p.Key))
            {
                sorted.Add(pair.Value);
            }
            return sorted;
        }

        private static RaycastHit withCollider(RaycastHit hit, Collider collider)
        {
            hit.m_Collider = collider;
            return hit;
        }
    }
}
