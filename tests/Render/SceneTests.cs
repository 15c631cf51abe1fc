using System.Drawing;
using System.IO;
using System.Linq;
using OpenGL;
using Syvidor.Daltavia.Stubble;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Loaders;
using Syvidor.Tests.Demo;
using Xunit;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Syvidor.Tests.Render
{
    [Collection("GL")]
    public class SceneTests
    {
        private const int Width = 64, Height = 48;

        /// <summary>
        /// Camera at z 5 looking at a 2x2 quad at the origin (columns about 14..49, rows 6..41 of the
        /// image), the half-and-half sky of IblTests, an omni light at z 3 that casts shadows.
        /// Hobo z is negated, so z 5 is written -5.
        /// </summary>
        private const string Hobo =
            "mtllib scene.mtl\n" +
            "o camera\ncamera perspective 50 36 0.1 100\nid 0\nparentid -1\nscale 1 1 1\nposition 0 0 -5\n" +
            "o sky\nsky usemtl sky\nid 1\nparentid -1\nscale 1 1 1\n" +
            "o quad\npolygon quad.obj usemtl picture\nid 2\nparentid -1\nscale 1 1 1\n" +
            "o light\nlight omni color 1 1 1 brightness 1 falloff inversesquare 10 shadow soft 16\nid 3\nparentid -1\nscale 1 1 1\nposition 0 0 -3\n";

        private const string Mtl =
            "newmtl sky\nKe 1 1 1\nmap_Ke sky.hdr\n" +
            "newmtl picture\nKd 1 1 1\nPr 0.5\nmap_Kd picture.png\n";

        /// <summary>
        /// The picture's top row at v = 1.
        /// </summary>
        private const string Obj =
            "v -1 -1 0\nv 1 -1 0\nv 1 1 0\nv -1 1 0\n" +
            "vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
            "vn 0 0 1\n" +
            "f 1/1/1 2/2/1 3/3/1 4/4/1\n";

        private readonly GlFixture _gl;

        public SceneTests(GlFixture gl) => _gl = gl;

        /// <summary>
        /// The rendered image and the six faces of the shadow capture, made once for these tests.
        /// </summary>
        private static (Pixels image, Pixels[] shadowFaces) _rendered;

        /// <summary>
        /// Loads the scene through HoboLoader with the repository's shaders and default textures,
        /// acquires it and renders it into a float target.
        /// </summary>
        private (Pixels image, Pixels[] shadowFaces) Render()
        {
            if (_rendered.image != null)
                return _rendered;
            using (var folder = new TempFolder(("scene.hobo", Hobo), ("scene.mtl", Mtl), ("quad.obj", Obj)))
            {
                var hoboLib = Build.InRepository("src/Demo/HoboLib");
                foreach (var file in Directory.GetFiles(hoboLib, "*", SearchOption.AllDirectories))
                    if (file.Contains("/Shaders/") || file.Contains("/Textures/"))
                        folder.Write("HoboLib" + file.Substring(hoboLib.Length), File.ReadAllBytes(file));
                folder.Write("sky.hdr", IblTests.HalfAndHalfSky());
                // 4x4: the upper two rows red, the lower two blue.
                using (var bitmap = new Bitmap(4, 4))
                {
                    for (int i = 0; i < 16; ++i)
                        bitmap.SetPixel(i % 4, i / 4, i < 8 ? Color.Red : Color.Blue);
                    bitmap.Save(folder["picture.png"], ImageFormat.Png);
                }

                using (new CurrentDirectoryScope(folder.Path))
                {
                    Scene scene = null;
                    DemoSupport.Load(context =>
                    {
                        var loader = new HoboLoader(context, new TextureLoader());
                        loader.Load("scene.hobo");
                        scene = loader.Scene;
                    });
                    _gl.Run(() =>
                    {
                        scene.Acquire();
                        using (var target = Gpu.Grey(Width, Height, (x, y) => 0))
                        using (var framebuffer = Gpu.Target(target))
                        {
                            scene.Render(framebuffer);
                            var depth = DemoSupport.Field<CubeMapDepthCapture>(scene, "_cubeDepthCapture").DepthTexture;
                            _rendered = (Pixels.Read(target), Enumerable.Range(0, 6)
                                .Select(face => Pixels.Read(depth, TextureTarget.TextureCubeMapPositiveX + face, 0, PixelFormat.DepthComponent))
                                .ToArray());
                        }
                        scene.Dispose();
                    });
                }
            }
            return _rendered;
        }

        [Fact]
        public void MeshIsDrawnInFrontOfTheSky()
        {
            var image = Render().image;

            // The sky's upper half above the horizon, its lower half below, beside the quad.
            foreach (var x in new[] { 2, Width - 3 })
            {
                IblTests.AssertColour(IblTests.Top, image, x, Height - 3, 0.1);
                IblTests.AssertColour(IblTests.Bottom, image, x, 2, 0.1);
            }
            // The quad in its picture's saturated colours, which the sky has not.
            for (int y = 10; y < 38; y += 4)
                for (int x = 18; x < 46; x += 4)
                {
                    var (r, g, b) = (image[x, y, 0], image[x, y, 1], image[x, y, 2]);
                    Assert.True(System.Math.Max(r, b) > 0.2f && System.Math.Max(r, b) > 4 * g, $"({x},{y}) is ({r}, {g}, {b})");
                }
        }

        [Fact]
        public void PictureTopRowShowsAtTheTopOfTheMesh()
        {
            // ImageLoader reads a bitmap top row first, Texture2D uploads that as t = 0, and ObjLoader
            // stores v as 1 - v: the obj's v = 1 shows the picture's top row.
            var image = Render().image;

            Assert.True(image[32, 34, 0] > 2 * image[32, 34, 2], $"upper part: red {image[32, 34, 0]}, blue {image[32, 34, 2]}");
            Assert.True(image[32, 14, 2] > 2 * image[32, 14, 0], $"lower part: red {image[32, 14, 0]}, blue {image[32, 14, 2]}");
        }

        [Fact]
        public void ShadowCaptureWritesDistanceOverRadiusIntoTheFaceTowardTheMesh()
        {
            // The light at z 3 (radius 10) sees the quad 3 away along -Z, face 5; the quad spans
            // about a third of that face, and nothing else is in view.
            var faces = Render().shadowFaces;

            for (int face = 0; face < 6; ++face)
            {
                Assert.Equal(16, faces[face].Width);
                Assert.Equal(1f, faces[face][0, 0], 3);
                Assert.Equal(face == 5 ? 0.3f : 1f, faces[face][8, 8], 2);
            }
        }
    }
}
