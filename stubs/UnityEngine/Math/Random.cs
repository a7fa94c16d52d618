// Stand-in for Unity's Random: a seedable xorshift128 generator (Unity's own algorithm) with a fixed default seed so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        // The generator's whole state; saving and restoring it replays the same numbers.
        [Serializable]
        public struct State
        {
            [SerializeField]
            private int s0;
            [SerializeField]
            private int s1;
            [SerializeField]
            private int s2;
            [SerializeField]
            private int s3;

            internal State(uint _s0, uint _s1, uint _s2, uint _s3)
            {
                s0 = unchecked((int)_s0);
                s1 = unchecked((int)_s1);
                s2 = unchecked((int)_s2);
                s3 = unchecked((int)_s3);
            }

            internal uint X { get { return unchecked((uint)s0); } }
            internal uint Y { get { return unchecked((uint)s1); } }
            internal uint Z { get { return unchecked((uint)s2); } }
            internal uint W { get { return unchecked((uint)s3); } }
        }

        // Unity seeds from the clock at start; the stand-in always starts from this seed.
        private const int DefaultSeed = 0;

        private static uint x;
        private static uint y;
        private static uint z;
        private static uint w;

        static Random()
        {
            InitState(DefaultSeed);
        }

        public static void InitState(int seed)
        {
            unchecked
            {
                x = (uint)seed;
                y = x * 1812433253u + 1u;
                z = y * 1812433253u + 1u;
                w = z * 1812433253u + 1u;
            }
        }

        public static State state
        {
            get { return new State(x, y, z, w); }
            set
            {
                x = value.X;
                y = value.Y;
                z = value.Z;
                w = value.W;
            }
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { return NextFloat(); }
        }

        // A float in [min, max], both ends included.
        public static float Range(float min, float max)
        {
            float t = NextFloat();
            return min * t + (1f - t) * max;
        }

        // An int in [min, max): max is never returned, except that Range(n, n) returns n.
        // With min > max the result lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                uint span = unchecked((uint)(max - min));
                return unchecked(min + (int)(NextUInt() % span));
            }
            if (min > max)
            {
                uint span = unchecked((uint)(min - max));
                return unchecked(min - (int)(NextUInt() % span));
            }
            return min;
        }

        private static uint NextUInt()
        {
            unchecked
            {
                uint t = x ^ (x << 11);
                x = y;
                y = z;
                z = w;
                w = (w ^ (w >> 19)) ^ (t ^ (t >> 8));
                return w;
            }
        }

        private static float NextFloat()
        {
            return (NextUInt() & 0x007FFFFFu) * (1f / 8388607f);
        }
    }
}
