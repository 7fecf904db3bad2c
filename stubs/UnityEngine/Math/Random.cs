// Plain stand-in for the Unity engine: UnityEngine.Random, a seeded generator so that runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object gate = new object();
        private static System.Random generator = new System.Random(0);

        public static void InitState(int seed)
        {
            lock (gate)
            {
                generator = new System.Random(seed);
            }
        }

        public static float value
        {
            get
            {
                lock (gate)
                {
                    return (float)generator.NextDouble();
                }
            }
        }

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
            lock (gate)
            {
                if (minInclusive < maxExclusive)
                {
                    return minInclusive + generator.Next(maxExclusive - minInclusive);
                }
                return minInclusive - generator.Next(minInclusive - maxExclusive);
            }
        }
    }
}
