/*
 * Checks the two blit modes by reading pixels back. A helper builds a source whose left half is
 * white and right half black, and a target filled with 0.25 grey. It blits the source into the
 * target under the GL fixture and returns the target's pixels. The facts then test chosen columns
 * to see where the source landed and where the grey fill survived.
 */
using Syvidor.Demo.HoboLib.Gpu;
using Xunit;

namespace Syvidor.Tests.Render
{
    [Collection("GL")]
    public class FrameBufferTests
    {
        private readonly GlFixture _gl;

        public FrameBufferTests(GlFixture gl) => _gl = gl;

        /// <summary>
        /// Blits a source whose left half is 1 and right half 0 into a target filled with 0.25.
        /// </summary>
        private Pixels Blit(int sourceWidth, int sourceHeight, int targetWidth, int targetHeight, bool keepAspect)
        {
            Pixels output = null;
            _gl.Run(() =>
            {
                // Integer division splits the source. For width 8, columns 0..3 are 1 and 4..7 are
                // 0. For an odd width the middle column falls in the right half.
                using (var source = Gpu.Grey(sourceWidth, sourceHeight, (x, y) => x < sourceWidth / 2 ? 1 : 0))
                using (var target = Gpu.Grey(targetWidth, targetHeight, (x, y) => 0.25f))
                using (var from = Gpu.Target(source))
                using (var to = Gpu.Target(target))
                {
                    if (keepAspect)
                        from.AspectBlit(to);
                    else
                        from.StretchBlit(to);
                    // The target is read back while both render targets are still undisposed
                    // inside the using block.
                    output = Pixels.Read(target);
                }
            });
            return output;
        }

        [Fact]
        public void StretchBlitCoversTheWholeTarget()
        {
            // 8x2 into 4x8 without keeping aspect stretches the left half over target columns 0..1
            // and the right half over 2..3. So column 0 is 1 and column 3 is 0 on every row.
            var output = Blit(8, 2, 4, 8, keepAspect: false);

            for (int y = 0; y < 8; ++y)
            {
                Assert.Equal(1f, output[0, y]);
                Assert.Equal(0f, output[3, y]);
            }
        }

        [Fact]
        public void AspectBlitLetterboxesAndPillarboxesCentred()
        {
            // 8x2 into 16x12: scale 2, a 16x4 band at rows 4..7.
            var wide = Blit(8, 2, 16, 12, keepAspect: true);
            // The scale is the smaller of 16/8=2 and 12/2=6. The 4-row band is centred in 12 rows,
            // leaving 4 rows of 0.25 above and below.
            for (int y = 0; y < 12; ++y)
            {
                var inside = y >= 4 && y < 8;
                Assert.Equal(inside ? 1 : 0.25f, wide[1, y]);
                Assert.Equal(inside ? 0 : 0.25f, wide[14, y]);
            }

            // 4x8 into 12x16: scale 2, an 8x16 band at columns 2..9.
            var tall = Blit(4, 8, 12, 16, keepAspect: true);
            for (int y = 0; y < 16; ++y)
            {
                Assert.Equal(0.25f, tall[1, y]);
                Assert.Equal(1f, tall[3, y]);
                Assert.Equal(0f, tall[8, y]);
                Assert.Equal(0.25f, tall[10, y]);
            }
        }
    }
}
