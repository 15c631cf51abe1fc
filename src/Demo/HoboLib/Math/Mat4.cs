/*
 * Builds and combines 4x4 transform and camera matrices for rendering. Factory methods produce
 * translation, scale, rotation, perspective and look-at matrices, the * operator composes them and
 * Inverse undoes them, each returning a new matrix. ToArray converts to column order for upload.
 * Since a * b applies b first to a column vector, Translate(...) * RotateY(...) rotates about the
 * origin and then moves.
 */
namespace Syvidor.Demo.HoboLib.Math
{
    /// <summary>
    /// An immutable 4x4 float matrix for column vectors (v' = M * v), so the translation sits in
    /// the last column. Values are held in row order; ToArray gives column order for GL.
    /// </summary>
    public class Mat4
    {
        readonly float[] _m; // row-major: _m[row * 4 + column]

        /// <summary>
        /// The values in row order: the first four are the top row.
        /// </summary>
        public Mat4(float m00, float m01, float m02, float m03,
                    float m10, float m11, float m12, float m13,
                    float m20, float m21, float m22, float m23,
                    float m30, float m31, float m32, float m33)
        {
            _m = new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        }

        Mat4(float[] m)
        {
            // Takes the array without copying; only Inverse and the product call this, each with a
            // fresh array, which keeps instances unchanged.
            _m = m;
        }

        public Vec3 Translation
        {
            // Column 3 of the top three rows: for Translate(2, 3, 4) this is (2, 3, 4).
            get { return new Vec3(_m[3], _m[7], _m[11]); }
        }

        /// <summary>
        /// Column-major copy, as UniformMatrix4fv expects without transpose; elements 12 to 14 hold
        /// the translation.
        /// </summary>
        public float[] ToArray()
        {
            var a = new float[16];
            // Row r, column c moves to c * 4 + r; for example _m[3], row 0 column 3, lands in
            // a[12], and the diagonal stays in place.
            for (int r = 0; r < 4; ++r)
                for (int c = 0; c < 4; ++c)
                    a[c * 4 + r] = _m[r * 4 + c];
            return a;
        }

        public static Mat4 Identity()
        {
            return new Mat4(1, 0, 0, 0,
                            0, 1, 0, 0,
                            0, 0, 1, 0,
                            0, 0, 0, 1);
        }

        public static Mat4 Translate(float x, float y, float z)
        {
            // Applied to the point (1, 1, 1, 1), Translate(2, 3, 4) gives (3, 4, 5, 1); directions
            // with w = 0 are unaffected.
            return new Mat4(1, 0, 0, x,
                            0, 1, 0, y,
                            0, 0, 1, z,
                            0, 0, 0, 1);
        }

        public static Mat4 Scale(float x, float y, float z)
        {
            // A zero factor makes the matrix singular, so its Inverse is unusable.
            return new Mat4(x, 0, 0, 0,
                            0, y, 0, 0,
                            0, 0, z, 0,
                            0, 0, 0, 1);
        }

        /// <summary>
        /// The rotations are right-handed and take radians.
        /// </summary>
        public static Mat4 RotateX(float a)
        {
            float c = (float)System.Math.Cos(a), s = (float)System.Math.Sin(a);
            // RotateX(π/2) turns +Y into +Z.
            return new Mat4(1, 0, 0, 0,
                            0, c, -s, 0,
                            0, s, c, 0,
                            0, 0, 0, 1);
        }

        public static Mat4 RotateY(float a)
        {
            float c = (float)System.Math.Cos(a), s = (float)System.Math.Sin(a);
            // RotateY(π/2) turns +Z into +X, so the -s sits in the bottom-left, not the top-right
            // as in RotateX and RotateZ.
            return new Mat4(c, 0, s, 0,
                            0, 1, 0, 0,
                            -s, 0, c, 0,
                            0, 0, 0, 1);
        }

        public static Mat4 RotateZ(float a)
        {
            float c = (float)System.Math.Cos(a), s = (float)System.Math.Sin(a);
            // RotateZ(π/2) turns +X into +Y, up to float rounding of the cosine.
            return new Mat4(c, -s, 0, 0,
                            s, c, 0, 0,
                            0, 0, 1, 0,
                            0, 0, 0, 1);
        }

        /// <summary>
        /// GL-style projection with the vertical field of view in degrees; view-space z from -near
        /// to -far maps to clip z -1 to 1.
        /// </summary>
        public static Mat4 Perspective(float fovy, float aspect, float near, float far)
        {
            // f is the cotangent of half the field of view: fovy * π / 360 is half of fovy in
            // radians, so fovy 90 gives f = 1.
            float f = 1f / (float)System.Math.Tan(fovy * System.Math.PI / 360.0);
            // With near 1 and far 3 the z row is (-2, -3) and w = -z: z = -1 gives -1, and z = -3
            // gives 3 / 3 = 1.
            return new Mat4(f / aspect, 0, 0, 0,
                            0, f, 0, 0,
                            0, 0, (far + near) / (near - far), 2f * far * near / (near - far),
                            0, 0, -1, 0);
        }

        /// <summary>
        /// View matrix as gluLookAt builds it: eye goes to the origin, the direction to target to
        /// -Z and up to +Y.
        /// </summary>
        public static Mat4 LookAt(Vec3 eye, Vec3 target, Vec3 up)
        {
            // If eye equals target, or up is parallel to the view direction, a zero vector reaches
            // Normalize and the matrix fills with NaNs.
            Vec3 f = Normalize(target - eye);
            Vec3 s = Normalize(Cross(f, up));
            // u is unit length because s and f are perpendicular unit vectors; it replaces up,
            // which need not be perpendicular to f.
            Vec3 u = Cross(s, f);
            // Example: eye (0, 0, 5) looking at the origin with up +Y gives s = +X, u = +Y and a
            // third row of (0, 0, 1, -5), so the origin lands at z = -5, in front of the camera.
            return new Mat4(s.X, s.Y, s.Z, -Dot(s, eye),
                            u.X, u.Y, u.Z, -Dot(u, eye),
                            -f.X, -f.Y, -f.Z, Dot(f, eye),
                            0, 0, 0, 1);
        }

        static float Dot(Vec3 a, Vec3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        static Vec3 Cross(Vec3 a, Vec3 b)
        {
            // Right-handed: Cross(+X, +Y) is +Z.
            return new Vec3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        static Vec3 Normalize(Vec3 v)
        {
            // A zero-length vector gives 0 / 0, so NaN components.
            float l = (float)System.Math.Sqrt(Dot(v, v));
            return new Vec3(v.X / l, v.Y / l, v.Z / l);
        }

        /// <summary>
        /// General inverse by cofactors. A singular matrix gives infinities or NaNs.
        /// </summary>
        public Mat4 Inverse()
        {
            var m = _m;
            var inv = new float[16];

            // The inv entries are the cofactors stored transposed, so inv[0], inv[4], inv[8] and
            // inv[12] are the cofactors of the top row m[0] to m[3].
            inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
            inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
            inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
            inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
            inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
            inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
            inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
            inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
            inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
            inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
            inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
            inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
            inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
            inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
            inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
            inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];

            // det holds one over the determinant, expanded along the top row; scaling the
            // transposed cofactors by it yields the inverse.
            float det = 1f / (m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12]);
            for (int i = 0; i < 16; ++i)
                inv[i] *= det;
            return new Mat4(inv);
        }

        public static Mat4 operator *(Mat4 a, Mat4 b)
        {
            var r = new float[16];
            // r[i][j] is row i of a times column j of b; with column vectors (a * b) * v equals a
            // * (b * v), so b acts first.
            for (int i = 0; i < 4; ++i)
                for (int j = 0; j < 4; ++j)
                    r[i * 4 + j] = a._m[i * 4] * b._m[j] + a._m[i * 4 + 1] * b._m[4 + j] + a._m[i * 4 + 2] * b._m[8 + j] + a._m[i * 4 + 3] * b._m[12 + j];
            return new Mat4(r);
        }
    }
}
