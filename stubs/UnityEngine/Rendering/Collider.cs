// Stand-in for Unity's Collider, BoxCollider and SphereCollider: shapes held as plain values that Physics' ray queries
// and trigger contacts test.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        /// <summary>
        /// Turning this off does not change bounds in this stub, while in Unity a disabled collider
        /// reports empty bounds. Ray queries and trigger checks skip it either way.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        // The world-space axis-aligned box around the shape. A bare Collider has no shape: a point at its transform.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        // Where the ray first meets the shape within maxDistance (distance along the ray and surface normal).
        internal virtual bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            return RaycastBox(ray, bounds, maxDistance, out distance, out normal);
        }

        // Slab test of a ray against an axis-aligned box. As in Unity, a ray that starts inside the shape does not hit it.
        internal static bool RaycastBox(Ray ray, Bounds box, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 min = box.center - box.extents;
            Vector3 max = box.center + box.extents;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            int nearAxis = -1;
            float nearSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-12f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis];
                float t2 = (hi[axis] - o[axis]) / d[axis];
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    nearAxis = axis;
                    nearSign = sign;
                }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar || tFar < 0f)
                {
                    return false;
                }
            }
            if (nearAxis < 0 || tNear < 0f || tNear > maxDistance)
            {
                return false;
            }
            distance = tNear;
            normal = new Vector3(nearAxis == 0 ? nearSign : 0f, nearAxis == 1 ? nearSign : 0f, nearAxis == 2 ? nearSign : 0f);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The box's eight corners carried through the transform; the ray test uses this axis-aligned hull.
        public override Bounds bounds
        {
            // For a rotated box this hull is bigger than the box itself. Rays can therefore hit
            // its empty corners and get an axis-aligned normal, whereas Unity tests rays against
            // the oriented box.
            get
            {
                Vector3 half = size * 0.5f;
                Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        center.x + ((i & 1) == 0 ? -half.x : half.x),
                        center.y + ((i & 2) == 0 ? -half.y : half.y),
                        center.z + ((i & 4) == 0 ? -half.z : half.z));
                    Vector3 w = transform.TransformPoint(corner);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        private float worldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = worldRadius;
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c = transform.TransformPoint(center);
            float r = worldRadius;
            Vector3 oc = ray.origin - c;
            Vector3 dir = ray.direction;
            float b = oc.x * dir.x + oc.y * dir.y + oc.z * dir.z;
            float cc = oc.x * oc.x + oc.y * oc.y + oc.z * oc.z - r * r;
            if (cc <= 0f)
            {
                return false;
            }
            float disc = b * b - cc;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            distance = -b - (float)Math.Sqrt(disc);
            if (distance > maxDistance)
            {
                return false;
            }
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }
}
