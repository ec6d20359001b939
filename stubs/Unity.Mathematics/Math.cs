// Stand-in for Unity.Mathematics (Unity package): the static math functions and the xorshift Random struct.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static int min(int x, int y) => x < y ? x : y;
        public static int max(int x, int y) => x > y ? x : y;
        public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
        public static long min(long x, long y) => x < y ? x : y;
        public static long max(long x, long y) => x > y ? x : y;

        public static int clamp(int x, int a, int b) => max(a, min(b, x));

        public static float sqrt(float x) => (float)Math.Sqrt(x);
        public static float floor(float x) => (float)Math.Floor(x);
        /// <summary>Halves round to the even neighbour.</summary>
        public static float round(float x) => (float)Math.Round(x);
        public static float2 round(float2 x) => new float2(round(x.x), round(x.y));

        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float lengthsq(float2 x) => dot(x, x);
        public static float length(float2 x) => sqrt(dot(x, x));
        public static float distancesq(float2 x, float2 y) => lengthsq(y - x);
        public static float distance(float2 x, float2 y) => length(y - x);
    }

    /// <summary>Xorshift32 generator; the state must never be zero.</summary>
    [Serializable]
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            state = seed;
            if (seed == 0) throw new ArgumentException("Seed must be non-zero");
            NextState();
        }

        private uint NextState()
        {
            if (state == 0) throw new InvalidOperationException("Invalid state 0. Random object has not been properly initialized");
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float NextFloat() => BitConverter.Int32BitsToSingle(0x3f800000 | (int)(NextState() >> 9)) - 1.0f;

        /// <summary>Uniform in [min, max).</summary>
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;

        /// <summary>Uniform in [min, max); max must not be below min.</summary>
        public int NextInt(int min, int max)
        {
            // This stub does not check that min is at most max. The package's NextInt checks this
            // when its math checks are enabled. A reversed range wraps to a large uint here.
            uint range = (uint)(max - min);
            return (int)(((ulong)NextState() * range) >> 32) + min;
        }

    }
}
