// Part of the engine stand-in (math value types): Random (the engine's global random numbers).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random();

        /// <summary>
        /// The seed feeds System.Random here, so a given seed yields other numbers than in Unity,
        /// whose generator differs.
        /// </summary>
        internal static void InitState(int seed) { _rng = new System.Random(seed); }

        // 0..1, both ends included.
        internal static float value { get { return _rng.NextInt64(0, (1L << 24) + 1) / (float)(1 << 24); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return Mathf.LerpUnclamped(minInclusive, maxInclusive, value);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return (int)(minInclusive + _rng.NextInt64((long)maxExclusive - minInclusive));
            if (maxExclusive < minInclusive) return (int)(maxExclusive + 1 + _rng.NextInt64((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
