// Stand-in for UnityEngine.Random (int Range has an exclusive maximum, float Range an inclusive one).
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        private static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        /// <summary>
        /// This stub's value never reaches 1, unlike Unity's value, which includes 1.0.
        /// </summary>
        public static float value => (float)s_Random.NextDouble();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? s_Random.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }
    }
}
