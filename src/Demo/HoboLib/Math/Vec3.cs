namespace Syvidor.Demo.HoboLib.Math
{
    /// <summary>
    /// A 3-component float vector, passed by value.
    /// </summary>
    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// Sets all three components to v.
        /// </summary>
        public Vec3(float v)
        {
            X = v;
            Y = v;
            Z = v;
        }

        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3 Zero()
        {
            return new Vec3(0f);
        }

        public static Vec3 operator +(Vec3 a, Vec3 b)
        {
            return new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vec3 operator -(Vec3 a, Vec3 b)
        {
            return new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
    }
}
