namespace Syvidor.Demo.HoboLib.Math
{
    public static class Interpolator
    {
        /// <summary>
        /// Cubic Bezier through p0 and p3 with control points p1 and p2; t runs from 0 (p0) to 1
        /// (p3).
        /// </summary>
        public static float Bezier(float p0, float p1, float p2, float p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }
    }
}
