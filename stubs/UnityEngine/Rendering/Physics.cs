// Stand-in for Unity's Physics: ray queries test the shapes of the enabled colliders on active objects (by layer mask;
// triggers count, as with Unity's default queriesHitTriggers), and trigger contacts are found once a frame by their
// boxes. No bodies move.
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
            // The hits come back sorted here, whereas Unity's RaycastAll returns them in no set
            // order.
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

        // The project's layer collision matrix: the pairs of layers whose colliders meet.
        private static readonly string[][] collidingLayers =
        {
            new[] { "Projectile", "Enemy" },
            new[] { "EnemyProjectile", "Player" },
        };

        private static readonly HashSet<long> touching = new HashSet<long>();

        // Called by Engine each frame: a pair of enabled colliders on active objects, one of them a trigger and one with
        // a Rigidbody, on layers that collide, gets OnTriggerEnter on both objects when their boxes start to overlap.
        internal static void SimulateTriggers()
        {
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject go in Engine.GameObjects)
            {
                if (go != null && go.activeInHierarchy)
                {
                    colliders.AddRange(System.Array.FindAll(go.GetComponents<Collider>(), c => c != null && c.enabled));
                }
            }
            HashSet<long> now = new HashSet<long>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if (!(a.isTrigger || b.isTrigger) || !layersCollide(a.gameObject.layer, b.gameObject.layer) || (a.GetComponentInParent<Rigidbody>() == null && b.GetComponentInParent<Rigidbody>() == null) || !overlap(a.bounds, b.bounds))
                    {
                        continue;
                    }
                    long key = ((long)System.Math.Min(a.GetInstanceID(), b.GetInstanceID()) << 32) | (uint)System.Math.Max(a.GetInstanceID(), b.GetInstanceID());
                    now.Add(key);
                    if (!touching.Contains(key))
                    {
                        sendTrigger(a.gameObject, b);
                        sendTrigger(b.gameObject, a);
                    }
                }
            }
            // A pair that stops overlapping just drops out of the set. No OnTriggerStay or
            // OnTriggerExit is ever sent, unlike Unity, which sends both.
            touching.Clear();
            touching.UnionWith(now);
        }

        internal static void ResetContacts()
        {
            touching.Clear();
        }

        private static bool layersCollide(int a, int b)
        {
            foreach (string[] pair in collidingLayers)
            {
                int x = LayerMask.NameToLayer(pair[0]);
                int y = LayerMask.NameToLayer(pair[1]);
                if ((a == x && b == y) || (a == y && b == x))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the axis-aligned boxes are compared, and boxes that merely touch count as
        /// overlapping. Spheres and rotated boxes can therefore start a contact before their real
        /// shapes meet, unlike Unity's shape-accurate test.
        /// </summary>
        private static bool overlap(Bounds a, Bounds b)
        {
            Vector3 d = a.center - b.center;
            Vector3 e = a.extents + b.extents;
            return System.Math.Abs(d.x) <= e.x && System.Math.Abs(d.y) <= e.y && System.Math.Abs(d.z) <= e.z;
        }

        private static void sendTrigger(GameObject target, Collider other)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb != null && mb.isActiveAndEnabled)
                {
                    Engine.SendMessage(mb, "OnTriggerEnter", other);
                }
            }
        }

        private static RaycastHit withCollider(RaycastHit hit, Collider collider)
        {
            hit.m_Collider = collider;
            return hit;
        }
    }
}
