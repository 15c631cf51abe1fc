/*
 * Checks Mat4's storage order, its inverse and LookAt, and the camera's projection, mostly by
 * moving points through a matrix and comparing to four decimal places.
 */
using System.Linq;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class Mat4Tests
    {
        /// <summary>
        /// Where the matrix takes the point, read from the translation column of m * Translate(p).
        /// </summary>
        private static float[] Apply(Mat4 m, float x, float y, float z)
        {
            var p = (m * Mat4.Translate(x, y, z)).Translation;
            return new[] { p.X, p.Y, p.Z };
        }

        private static void AssertNear(float[] expected, float[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; ++i)
                Assert.Equal(expected[i], actual[i], 4);
        }

        [Fact]
        public void ValuesGoInByRowsAndOutByColumns()
        {
            // The constructor takes values row by row and ToArray returns them column by column,
            // so a translation sits at indices 12 to 14.
            var m = new Mat4(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16);

            Assert.Equal(new float[] { 1, 5, 9, 13, 2, 6, 10, 14, 3, 7, 11, 15, 4, 8, 12, 16 }, m.ToArray());
            Assert.Equal(new float[] { 7, 8, 9 }, Mat4.Translate(7, 8, 9).ToArray().Skip(12).Take(3));
        }

        [Fact]
        public void InverseUndoesTheMatrix()
        {
            // Combining translation, rotation and non-uniform scale makes every entry of the
            // inverse matter.
            var m = Mat4.Translate(1, -2, 3) * Mat4.RotateY(0.7f) * Mat4.RotateX(-0.3f) * Mat4.Scale(2, 3, 0.5f);

            AssertNear(Mat4.Identity().ToArray(), (m * m.Inverse()).ToArray());
        }

        [Fact]
        public void LookAtPutsTheEyeAtTheOriginLookingDownMinusZ()
        {
            // With the eye at (3,0,0) looking at the origin, the eye maps to the origin, the
            // target lies 3 units down −Z, up stays +Y, and world −Z becomes camera +X.
            var view = Mat4.LookAt(new Vec3(3, 0, 0), new Vec3(0, 0, 0), new Vec3(0, 1, 0));

            AssertNear(new[] { 0f, 0, 0 }, Apply(view, 3, 0, 0));
            AssertNear(new[] { 0f, 0, -3 }, Apply(view, 0, 0, 0));
            AssertNear(new[] { 0f, 1, 0 }, Apply(view, 3, 1, 0));
            AssertNear(new[] { 1f, 0, 0 }, Apply(view, 3, 0, -1));
        }

        [Fact]
        public void CameraProjectionFollowsItsClipPlanes()
        {
            var camera = new Camera("camera") { Projection = ProjectionType.Perspective, SensorSize = 36, FocalLength = 50, Aspect = 1.5f };
            var first = camera.ProjectionMatrix.ToArray();

            // The projection must be rebuilt from the current clip planes rather than kept from
            // the first read.
            camera.ZNear = 0.1f;

            Assert.NotEqual(first, camera.ProjectionMatrix.ToArray());
        }
    }
}
