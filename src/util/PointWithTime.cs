/*
 * Pairs a Vector3 point with a float time in one value type.
 */
using UnityEngine;

namespace aldetor.util
{
    public struct PointWithTime
    {
        public Vector3 Point;
        public float Time;
    }
}
