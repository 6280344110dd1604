// Stand-in for UnityEngine.Random (Unity engine, not available outside the editor): a seeded xorshift128.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Random, this stub has no insideUnitSphere, insideUnitCircle, onUnitSphere,
    /// rotation or ColorHSV; only value, both Range overloads, InitState and state exist.
    /// </summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            private uint s0;
            private uint s1;
            private uint s2;
            private uint s3;

            internal State(uint s0, uint s1, uint s2, uint s3)
            {
                this.s0 = s0;
                this.s1 = s1;
                this.s2 = s2;
                this.s3 = s3;
            }

            internal uint Next()
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        private static State current = Seeded(Environment.TickCount);

        private static State Seeded(int seed)
        {
            uint s0 = (uint)seed;
            uint s1 = s0 * 1812433253u + 1u;
            uint s2 = s1 * 1812433253u + 1u;
            uint s3 = s2 * 1812433253u + 1u;
            return new State(s0, s1, s2, s3);
        }

        public static State state
        {
            get => current;
            set => current = value;
        }

        public static void InitState(int seed)
        {
            current = Seeded(seed);
        }

        // A float in [0, 1], both ends included.
        public static float value => (current.Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // max is exclusive; when min > max the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            uint r = current.Next();
            if (minInclusive < maxExclusive)
            {
                long span = (long)maxExclusive - minInclusive;
                return (int)(minInclusive + (long)(r % (ulong)span));
            }
            long reverseSpan = (long)minInclusive - maxExclusive;
            return (int)(minInclusive - (long)(r % (ulong)reverseSpan));
        }
    }
}
