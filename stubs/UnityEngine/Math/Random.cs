// Stand-in for the Unity engine: Random (seedable xorshift128 generator).
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        private static uint x, y, z, w;

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            x = s;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
        }

        private static uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + NextUInt() % (uint)((long)maxExclusive - minInclusive));
            }
            return (int)(maxExclusive + 1 + NextUInt() % (uint)((long)minInclusive - maxExclusive));
        }
    }
}
