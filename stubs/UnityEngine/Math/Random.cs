// Stand-in for UnityEngine.Random (Unity engine, not available here): the members the game's scripts use.
namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random s_Rng = new System.Random();


        // Uniform in [0, 1], both ends included.
        public static float value => (float)(s_Rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1));

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is excluded; equal bounds give min; when max < min the result is in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return minInclusive + (int)(s_Rng.NextInt64((long)maxExclusive - minInclusive));
            if (maxExclusive == minInclusive) return minInclusive;
            return maxExclusive + 1 + (int)(s_Rng.NextInt64((long)minInclusive - maxExclusive));
        }
    }
}
