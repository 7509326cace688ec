// Stand-in for UnityEngine.Random: one shared generator with Unity's ranges (int max exclusive, float both inclusive).
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // [0, 1], both ends included
        public static float value => (float)(generator.Next(0x1000000 + 1) / (double)0x1000000);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + generator.Next(maxExclusive - minInclusive);
            if (minInclusive > maxExclusive) return minInclusive - generator.Next(minInclusive - maxExclusive);
            return minInclusive;
        }
    }
}
