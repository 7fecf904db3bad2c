// Plain stand-in for the Unity engine: UnityEngine.Random, a seeded generator so that runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object gate = new object();
        private static System.Random generator = new System.Random(0);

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
    }
}
