/*
 * Renders each GPU filter into a float texture on the shared GL context of GlFixture and checks
 * the pixels it reads back. Apply creates the target, framebuffer and input textures inside one
 * _gl.Run call. It sets the filter's input and output, applies the filter, disposes it and reads
 * the target, so all GL work runs in the fixture's Run. Spike gives a single lit texel.
 * SpreadAlong checks that a blur lights only its own axis, mirror-symmetric and peaked at the
 * centre, and returns the total. Most checks compare pixels to three decimals.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using OpenGL;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Filters;
using Syvidor.Demo.HoboLib.Gpu;
using Xunit;

namespace Syvidor.Tests.Render
{
    /// <summary>
    /// The "GL" collection gives these tests the shared GlFixture and runs them one after another.
    /// </summary>
    [Collection("GL")]
    public class FilterTests
    {
        private readonly GlFixture _gl;

        public FilterTests(GlFixture gl) => _gl = gl;

        /// <summary>
        /// Runs the filter over the input (and a second texture, handed to useSecond) into a float
        /// target of the given size and reads the target.
        /// </summary>
        private Pixels Apply(BaseFilter filter, Func<Texture2D> input, int width, int height,
            Func<Texture2D> second = null, Action<Texture2D> useSecond = null)
        {
            Pixels output = null;
            _gl.Run(() =>
            {
                using (var target = Gpu.Grey(width, height, (x, y) => 0))
                using (var framebuffer = Gpu.Target(target))
                using (var texture = input())
                using (var texture2 = second?.Invoke())
                {
                    // Runs before the filter is acquired, so a second input is attached before
                    // Apply; texture2 is null when no second texture is given.
                    useSecond?.Invoke(texture2);
                    filter.Acquire();
                    filter.ColorTexture = texture;
                    filter.OutputFrameBuffer = framebuffer;
                    filter.Apply();
                    // The filter is disposed after one pass, so each Apply call needs a new
                    // filter.
                    filter.Dispose();
                    output = Pixels.Read(target);
                }
            });
            return output;
        }

        /// <summary>
        /// A square grey texture, zero everywhere except value at (x0, y0).
        /// </summary>
        private static Func<Texture2D> Spike(int size, int x0, int y0, float value) =>
            () => Gpu.Grey(size, size, (x, y) => x == x0 && y == y0 ? value : 0);

        /// <summary>
        /// The lit pixels, summed: the spike's weight spread, and nothing outside the axis.
        /// </summary>
        private static float SpreadAlong(Pixels output, bool horizontal)
        {
            float sum = 0;
            for (int y = 0; y < output.Height; ++y)
                for (int x = 0; x < output.Width; ++x)
                {
                    // Distances from the centre (7, 7): along the blur axis and across it, with x
                    // and y swapping roles for a vertical blur.
                    var (along, across) = horizontal ? (x - 7, y - 7) : (y - 7, x - 7);
                    // Pixels on the axis up to 3 from the centre must be lit; every other pixel
                    // must be 0 to three decimals.
                    if (across == 0 && System.Math.Abs(along) <= 3)
                        Assert.True(output[x, y] > 0.01f, $"({x},{y}) is dark");
                    else
                        Assert.Equal(0f, output[x, y], 3);
                    // Mirror symmetry about the centre: for example (9, 7) must equal (5, 7) for a
                    // horizontal blur.
                    if (along > 0)
                        Assert.Equal(output[x, y], horizontal ? output[14 - x, y] : output[x, 14 - y], 3);
                    sum += output[x, y];
                }
            // The centre stays the largest value but below the full spike, so weight was spread
            // outward.
            Assert.True(output[7, 7] < 1 && output[7, 7] > (horizontal ? output[8, 7] : output[7, 8]));
            return sum;
        }

        [Fact]
        public void BlitterCopiesEveryChannel()
        {
            // 64 bytes for a 4 by 4 image with four channels; since 37 is odd, i * 37 mod 256
            // differs for every i below 256, so a swapped channel would show.
            var bytes = Enumerable.Range(0, 4 * 4 * 4).Select(i => (byte)(i * 37 % 256)).ToArray();
            var read = new byte[bytes.Length];
            _gl.Run(() =>
            {
                var image = new Image();
                image.SetBytes(4, 4, 4, bytes);
                using (var input = Gpu.Upload(image))
                using (var output = new Texture2D("output"))
                using (var blitter = new TextureBlitter("blitter"))
                {
                    output.Acquire();
                    output.SetEmptyByteRGBA(4, 4);
                    using (var framebuffer = Gpu.Target(output))
                    {
                        blitter.Acquire();
                        blitter.ColorTexture = input;
                        blitter.OutputFrameBuffer = framebuffer;
                        blitter.Apply();
                    }
                    output.Bind(0);
                    var handle = GCHandle.Alloc(read, GCHandleType.Pinned);
                    // Reads the output back as BGRA bytes into the pinned array; equality with the
                    // input shows every channel copied in place.
                    GL.GetTexImage(TextureTarget.Texture2D, 0, PixelFormat.Bgra, PixelType.UnsignedByte, handle.AddrOfPinnedObject());
                    // Freed after the read, so the array is no longer pinned.
                    handle.Free();
                }
            });

            Assert.Equal(bytes, read);
        }

        [Fact]
        public void AdderSumsBothTexturesWithTheirScales()
        {
            var adder = new TextureAdder("adder") { Scale = 2, Scale2 = -0.5f };

            // The first texture is x/4 and the second y/4; the second reaches the adder through
            // ColorTexture2.
            var output = Apply(adder, () => Gpu.Grey(4, 4, (x, y) => x / 4f), 4, 4,
                () => Gpu.Grey(4, 4, (x, y) => y / 4f), texture => adder.ColorTexture2 = texture);

            for (int y = 0; y < 4; ++y)
                for (int x = 0; x < 4; ++x)
                    Assert.Equal(2 * x / 4f - 0.5f * y / 4f, output[x, y, 1], 3);
        }

        [Fact]
        public void HorizontalBlurSpreadsAlongRowsOnly()
        {
            var output = Apply(new HorizontalBlur("blur") { Size = 4 }, Spike(15, 7, 7, 1), 15, 15);

            // With Size 4 on a 15 by 15 spike of 1, the lit pixels must sum to 1 to two decimals,
            // so the blur keeps the total weight.
            Assert.Equal(1f, SpreadAlong(output, horizontal: true), 2);
        }

        [Fact]
        public void VerticalBlurSpreadsAlongColumnsOnly()
        {
            var output = Apply(new VerticalBlur("blur") { Size = 4 }, Spike(15, 7, 7, 1), 15, 15);

            Assert.Equal(1f, SpreadAlong(output, horizontal: false), 2);
        }

        [Fact]
        public void DownsamplerAveragesTheFootprintOfEachPixel()
        {
            // Texel (5, 5) lies in the footprint of output pixel (1, 1) when 16 texels become 4.
            var output = Apply(new Downsampler("down") { Size = 4 }, Spike(16, 5, 5, 16), 4, 4);

            // Every pixel but (1, 1) stays exactly 0.
            for (int y = 0; y < 4; ++y)
                for (int x = 0; x < 4; ++x)
                    if ((x, y) != (1, 1))
                        Assert.Equal(0f, output[x, y]);
            // 16/16 is the spike averaged over the 4 by 4 texels of one output pixel; the lower
            // bound 16/36 allows a footprint of up to 6 by 6.
            Assert.InRange(output[1, 1], 16f / 36, 16f / 16);
            // Channel 3 of an untouched pixel must be 1.
            Assert.Equal(1f, output[0, 0, 3], 3);
        }

        [Fact]
        public void ToneMapperMapsHdrIntoTheUnitRangeMonotonically()
        {
            // Values from 0 to 100 in one row, one per pixel.
            var values = new[] { 0f, 0.05f, 0.25f, 0.5f, 1, 2, 4, 100 };

            var output = Apply(new FilmicToneMapper("tone"), () => Gpu.Grey(values.Length, 1, (x, y) => values[x]), values.Length, 1);

            var mapped = Enumerable.Range(0, values.Length).Select(x => output[x, 0]).ToArray();
            // 0 maps to 0. Each value up to 4 maps higher than the one before it. 4 stays below 1,
            // and 100 reaches 1 to three decimals.
            Assert.Equal(0f, mapped[0]);
            for (int i = 1; i < mapped.Length - 1; ++i)
                Assert.True(mapped[i] > mapped[i - 1], $"{values[i]} maps to {mapped[i]}, not above {mapped[i - 1]}");
            Assert.True(mapped[6] < 1, "4 saturates");
            Assert.Equal(1f, mapped[7], 3);
        }

        [Fact]
        public void FxaaSoftensAnAliasedEdgeOnly()
        {
            // A staircase: white right of the diagonal.
            var output = Apply(new FastApproximateAntialiasing("fxaa"), () => Gpu.Grey(16, 16, (x, y) => x > y ? 1 : 0), 16, 16);

            // Pixels more than 2 from the diagonal must be unchanged. Pixels near it are counted
            // as softened when strictly between 0.05 and 0.95.
            int softened = 0;
            for (int y = 0; y < 16; ++y)
                for (int x = 0; x < 16; ++x)
                {
                    if (System.Math.Abs(x - y) > 2)
                        Assert.Equal(x > y ? 1 : 0, output[x, y], 3);
                    else if (output[x, y] > 0.05f && output[x, y] < 0.95f)
                        ++softened;
                }
            // At least 8 pixels near the diagonal must have been softened.
            Assert.True(softened >= 8, $"{softened} edge pixels softened");
        }

        [Fact]
        public void DepthOfFieldBlursOutOfFocusAndKeepsFocusedPixels()
        {
            // A pixel checkerboard; depth 0 (about 2.96 between planes 1 and 100) on the left half,
            // in focus at 3 ± 1, and depth 1 (the far plane) on the right half.
            Func<int, int, float> checker = (x, y) => (x + y) % 2;
            // Focus at 3 with a focus range of 1 and a defocus range of 1; the depth texture is
            // set through DepthTexture below.
            var dof = new DepthOfField("dof") { Size = 128, ZNear = 1, ZFar = 100, FocusCenter = 3, FocusRange = 1, DefocusRange = 1 };

            var output = Apply(dof, () => Gpu.Grey(32, 32, checker), 32, 32,
                () => Gpu.Grey(32, 32, (x, y) => x < 16 ? 0 : 1), texture => dof.DepthTexture = texture);

            // Only rows 2 to 29 are checked. Columns 0 to 15 must keep the checker exactly.
            // Columns 20 to 29 must blur to a grey between 0.3 and 0.7. Columns 16 to 19, beside
            // the boundary, are left unchecked.
            for (int y = 2; y < 30; ++y)
            {
                for (int x = 0; x < 16; ++x)
                    Assert.Equal(checker(x, y), output[x, y], 3);
                for (int x = 20; x < 30; ++x)
                    Assert.InRange(output[x, y], 0.3f, 0.7f);
            }
        }
    }
}
