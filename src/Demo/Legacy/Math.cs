/*
 * Small numeric helpers: a shared random source giving doubles in [0, 1), a max that returns b on
 * ties, float sine and cosine, and Clamp extensions. The class shares its name with System.Math,
 * so its own body reaches the framework by the full name.
 */
using System;

namespace Syvidor.Demo.Legacy {
    public static class Math {
        private static readonly Random random = new Random();
        public static double Random() {
            return random.NextDouble();
        }

        public static double max(double a, double b) {
            if (a>b) {
                return a;
            } else {
                return b;
            }
        }
        public static float sin(float a) { return (float)System.Math.Sin(a); }
        public static float cos(float a) { return (float)System.Math.Cos(a); }

        /// <summary>
        /// Min applies first, so when min exceeds max the result is min: Clamp(5, 4, 2) gives
        /// Min(2, 5) = 2, then Max(4, 2) = 4.
        /// </summary>
        public static float Clamp(this float f, float min, float max)
        {
            return System.Math.Max(min, System.Math.Min(max, f));
        }
        
        public static int Clamp(this int f, int min, int max)
        {
            return System.Math.Max(min, System.Math.Min(max, f));
        }
    }
}
