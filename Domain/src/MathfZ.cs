using System;
using System.Numerics;

namespace Domain
{
    /// <summary>
    /// Unity's Mathf helpers without UnityEngine, so the rules run on the server too.
    /// </summary>
    public static class MathfZ
    {
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class MathZ
    {
        /// <summary>
        /// Keeps the given number of most significant decimal digits and zeroes the rest:
        /// CutHighDigit(123456, 4) is 123400.
        /// </summary>
        public static BigInteger CutHighDigit(BigInteger v, int digits)
        {
            var length = BigInteger.Abs(v).ToString().Length;
            if (length <= digits)
                return v;
            var unit = BigInteger.Pow(10, length - digits);
            return v / unit * unit;
        }
    }
}
