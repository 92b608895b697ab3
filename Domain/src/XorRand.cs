/*
 * Xorshift generator with 128 bits of state in four uint words; each Next shifts the words along
 * and mixes in a new last word. A per-thread shared instance serves the static helpers and any
 * caller that passes a null generator.
 */
using System;

namespace Domain
{
    /// <summary>
    /// Xorshift random generator. Ranges take an exclusive upper bound.
    /// </summary>
    public class XorRand
    {
        /// <summary>
        /// Each thread gets its own instance, created on first use in Static, so threads never
        /// share state.
        /// </summary>
        [ThreadStatic]
        private static XorRand _static;

        private uint _x, _y, _z, _w;

        public XorRand()
            : this(Guid.NewGuid().GetHashCode())
        {
        }

        public XorRand(int seed)
        {
            // Only _w comes from the seed, so equal seeds give equal sequences.
            _x = 123456789;
            _y = 362436069;
            _z = 521288629;
            _w = (uint)seed;
        }

        private static XorRand Static
        {
            get { return _static ?? (_static = new XorRand()); }
        }

        public uint Next()
        {
            var t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return _w;
        }

        public int Range(int min, int maxExclusive)
        {
            if (maxExclusive <= min)
                return min;
            // Range(5, 8) with Next() returning 10 gives 5 + 10 % 3 = 6; an empty or inverted
            // range returns min.
            return min + (int)(Next() % (uint)(maxExclusive - min));
        }

        public double NextDouble()
        {
            // Dividing by 2^32 keeps the result in [0, 1).
            return Next() / (uint.MaxValue + 1.0);
        }

        public static int StaticRange(int min, int maxExclusive)
        {
            return Static.Range(min, maxExclusive);
        }

        public static bool StaticDice(decimal probability)
        {
            return (decimal)Static.NextDouble() < probability;
        }

        /// <summary>
        /// Shifting out the top bit keeps the value non-negative.
        /// </summary>
        public static int StaticValue { get { return (int)(Static.Next() >> 1); } }

        internal static XorRand OrStatic(XorRand rand)
        {
            return rand ?? Static;
        }
    }
}
