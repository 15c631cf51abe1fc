/*
 * Runs image-based-lighting preprocessing end to end. A two-colour sky .hdr is written to a
 * temporary folder, and the image and the ibl_preprocess shader programs are loaded through the
 * demo loaders before any GL work. Under the GL fixture it acquires the shaders, a SkyObject whose
 * material maps that image, and an IblPreprocessor, then calls PreprocessIBL. The environment,
 * irradiance and prefilter cubemaps and the BRDF table are fetched by field name and sampled
 * against the known radiances. Everything acquired is disposed at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenGL;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Loaders;
using Syvidor.Demo.HoboLib.Objects;
using Syvidor.Tests.Demo;
using Xunit;

namespace Syvidor.Tests.Render
{
    [Collection("GL")]
    public class IblTests
    {
        internal static readonly float[] Top = { 2, 1, 0.5f }, Bottom = { 0.5f, 0.5f, 0.5f };

        private readonly GlFixture _gl;

        public IblTests(GlFixture gl) => _gl = gl;

        /// <summary>
        /// A 32x16 flat .hdr: the upper half of the sky radiance Top, the lower half Bottom.
        /// </summary>
        internal static byte[] HalfAndHalfSky() =>
            DemoSupport.Hdr(32, 16, Enumerable.Range(0, 32 * 16).SelectMany(i => i < 32 * 8 ? new byte[] { 128, 64, 32, 130 } : new byte[] { 128, 128, 128, 128 }));

        /// <summary>
        /// The tolerance is relative per channel. For Top[0]=2 at tolerance 0.01, red must lie in
        /// 1.98..2.02. Channel 3 is never checked.
        /// </summary>
        internal static void AssertColour(float[] expected, Pixels pixels, int x, int y, double tolerance)
        {
            for (int c = 0; c < 3; ++c)
                Assert.InRange(pixels[x, y, c], expected[c] * (1 - tolerance), expected[c] * (1 + tolerance));
        }

        /// <summary>
        /// Faces follow GL's cube order +X, -X, +Y, -Y, +Z, -Z, so face 2 is +Y and face 3 is -Y.
        /// </summary>
        private static Pixels Face(BaseTexture cube, int face, int level = 0) =>
            Pixels.Read(cube, TextureTarget.TextureCubeMapPositiveX + face, level);

        [Fact]
        public void SkyImageBecomesEnvironmentIrradianceAndPrefilteredMapsAndABrdfTable()
        {
            var image = new Image();
            // Filled by the load callback and used later inside the GL run.
            Dictionary<string, Shader> shaders = null;
            // The folder is disposed before the GL run, so the image and shaders must be fully
            // loaded by the time the using block ends.
            using (var folder = new TempFolder())
            {
                folder.Write("sky.hdr", HalfAndHalfSky());
                var shd = Build.InRepository("src/Demo/HoboLib/Shaders/ibl_preprocess.shd");
                DemoSupport.Load(context =>
                {
                    new ImageLoader(context).Load(folder["sky.hdr"], image);
                    var loader = new ShdLoader(context);
                    loader.Load(shd);
                    shaders = loader.Programs;
                });
            }

            _gl.Run(() =>
            {
                foreach (var shader in shaders.Values)
                    shader.Acquire();
                var sky = new SkyObject("sky") { Material = new Material("sky") { MapKe = new Sampler("sky") { Map = new Texture2D("sky", image) } } };
                // The material and then the sky are acquired before the preprocessor reads the
                // sky's map.
                sky.Material.Acquire();
                sky.Acquire();
                using (var preprocessor = new IblPreprocessor("ibl", shaders))
                {
                    preprocessor.Acquire();
                    sky.PreprocessIBL(preprocessor);
                }

                // The image's top row is up: the +Y face (2) sees only the upper half, -Y (3) the lower.
                var environment = DemoSupport.Field<TextureCubeMap>(sky, "_environment");
                var (up, down) = (Face(environment, 2), Face(environment, 3));
                // A stride of 97 samples a spread of texels without reading them all. x and y are
                // recovered from the flat index.
                for (int i = 0; i < up.Width * up.Height; i += 97)
                {
                    AssertColour(Top, up, i % up.Width, i / up.Width, 0.01);
                    AssertColour(Bottom, down, i % up.Width, i / up.Width, 0.01);
                }

                // Irradiance / PI: the radiance of a uniform hemisphere, half and half at the horizon.
                var irradiance = DemoSupport.Field<TextureCubeMap>(sky, "_irradiance");
                AssertColour(Top, Face(irradiance, 2), 16, 16, 0.05);
                AssertColour(Bottom, Face(irradiance, 3), 16, 16, 0.05);
                // The +X face straddles the horizon, so it expects the channel-wise average:
                // (2+0.5)/2=1.25, (1+0.5)/2=0.75 and 0.5.
                AssertColour(Top.Zip(Bottom, (a, b) => (a + b) / 2).ToArray(), Face(irradiance, 0), 16, 16, 0.05);

                // Every roughness level looking up sees the upper half only.
                var prefilter = DemoSupport.Field<TextureCubeMap>(sky, "_prefilter");
                // Samples texel (64>>level, 64>>level), which is 64, 32, 16, 8 and 4 for levels
                // 0..4, following the halving of each mip level.
                for (int level = 0; level < 5; ++level)
                    AssertColour(Top, Face(prefilter, 2, level), 64 >> level, 64 >> level, 0.05);

                var brdf = Pixels.Read(DemoSupport.Field<Texture2D>(sky, "_brdfLut"));
                for (int i = 0; i < brdf.Width * brdf.Height; ++i)
                {
                    // Each BRDF texel is four floats, and channels 0 and 1 are taken as scale and
                    // bias. Both must be non-negative and sum to at most 1, with a small margin.
                    var (scale, bias) = (brdf.Data[4 * i], brdf.Data[4 * i + 1]);
                    Assert.True(scale >= 0 && bias >= 0 && scale + bias <= 1.01f, $"texel {i}: scale {scale}, bias {bias}");
                }
                // A smooth surface seen head-on reflects all: scale 1, bias 0.
                Assert.InRange(brdf[brdf.Width - 1, 0, 0], 0.95f, 1.01f);

                // Disposal runs sky, then material, then shaders.
                sky.Dispose();
                sky.Material.Dispose();
                foreach (var shader in shaders.Values)
                    shader.Dispose();
            });
        }
    }
}
