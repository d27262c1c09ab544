// Stand-in for UnityEngine's Random: a seedable, deterministic generator (xorshift128).
namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static int _seed;
        /// <summary>
        /// Every run starts from seed 0 here, unlike Unity, which seeds randomly at startup.
        /// </summary>
        static Random() { seed = 0; }
        public static int seed
        {
            get { return _seed; }
            set
            {
                _seed = value;
                uint x = (uint)value;
                s0 = x; s1 = s0 * 1812433253u + 1; s2 = s1 * 1812433253u + 1; s3 = s2 * 1812433253u + 1;
                if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
            }
        }
        static uint Next()
        {
            uint t = s0 ^ (s0 << 11); s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));
    }
}
