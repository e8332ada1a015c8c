// Stand-in for UnityEngine's Random: a seedable xorshift128 generator with Unity's range rules.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0) s3 = 1u;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>0..1, both ends included.</summary>
        public static float value => (float)(Next() / (double)uint.MaxValue);

        /// <summary>min..max, both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>min..max-1; min when the range is empty.</summary>
        public static int Range(int min, int max)
        {
            if (max > min) return min + (int)(Next() % (uint)((long)max - min));
            if (max < min) return min - (int)(Next() % (uint)((long)min - max));
            return min;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float zz = Range(-1f, 1f), angle = value * 2f * Mathf.PI, rr = Mathf.Sqrt(1f - zz * zz);
                return new Vector3(Mathf.Cos(angle) * rr, Mathf.Sin(angle) * rr, zz);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
    }
}
