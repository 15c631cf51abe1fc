/*
 * Feeds hand-built Radiance HDR files through ImageLoader and compares the decoded floats, for
 * both flat and run-length rows, and checks the PPM writer. Each pixel is a shared-exponent RGBE
 * quad, so a component decodes to mantissa × 2^(exponent − 136).
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Loaders;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class HdrReaderTests
    {
        /// <summary>
        /// Writes the bytes into a throwaway folder and loads them while the folder still exists.
        /// </summary>
        private static Image Read(byte[] hdr)
        {
            using (var folder = new TempFolder())
            {
                folder.Write("sky.hdr", hdr);
                var image = new Image();
                DemoSupport.Load(context => new ImageLoader(context).Load(folder["sky.hdr"], image));
                return image;
            }
        }

        [Fact]
        public void FlatPixelsDecodeTopRowFirst()
        {
            // Worked values: 128 with exponent 129 gives 128 × 2^-7 = 1, exponent 0 gives black,
            // 64 with 128 gives 0.25, and exponent 136 keeps 1, 2, 3 unchanged.
            var image = Read(DemoSupport.Hdr(3, 2, new byte[]
            {
                128, 0, 0, 129,   0, 128, 0, 130,   0, 0, 64, 129,
                200, 200, 200, 0,   64, 64, 64, 128,   1, 2, 3, 136,
            }));

            Assert.Equal((3, 2, 3), (image.Width, image.Height, image.Channels));
            Assert.Equal(new[] { 1f, 0, 0, 0, 2, 0, 0, 0, 0.5f, 0, 0, 0, 0.25f, 0.25f, 0.25f, 1, 2, 3 }, image.FloatData);
        }

        [Fact]
        public void RunLengthScanlinesDecodePerComponent()
        {
            // Eight pixels a row: red a run of 128, green the literals 0, 16, ..., 112, blue a run
            // of 0, the exponent a run of 129 (row 0) or 130 (row 1).
            var pixels = new List<byte>();
            foreach (byte exponent in new byte[] { 129, 130 })
            {
                // The bytes 2, 2 followed by width bytes 0, 8 start a run-length row; after that,
                // each component has a count, where a count above 128 repeats the next byte count
                // − 128 times and a smaller count is followed by that many literal bytes.
                pixels.AddRange(new byte[] { 2, 2, 0, 8, 128 + 8, 128, 8 });
                pixels.AddRange(Enumerable.Range(0, 8).Select(x => (byte)(16 * x)));
                pixels.AddRange(new byte[] { 128 + 8, 0, 128 + 8, exponent });
            }

            var image = Read(DemoSupport.Hdr(8, 2, pixels));

            // At exponent 129, red 128 decodes to 1 and green 16x decodes to x/8; row 1's exponent
            // of 130 doubles every value.
            var expected = Enumerable.Range(0, 2).SelectMany(y => Enumerable.Range(0, 8)
                .SelectMany(x => new[] { 1f, x / 8f, 0 }.Select(c => c * (y + 1))));
            Assert.Equal((8, 2), (image.Width, image.Height));
            Assert.Equal(expected, image.FloatData);
        }

        [Fact]
        public void PpmsAreWrittenRedFirstOverAnyOlderFile()
        {
            // The older 100-character file must be wholly replaced, so any old bytes left after
            // the new output fail the check.
            using (var folder = new TempFolder(("out.ppm", new string('x', 100))))
            {
                using (var bitmap = new System.Drawing.Bitmap(1, 1))
                {
                    bitmap.SetPixel(0, 0, System.Drawing.Color.FromArgb(255, 0, 0));
                    bitmap.Save(folder["red.png"], System.Drawing.Imaging.ImageFormat.Png);
                }
                var image = new Image();
                DemoSupport.Load(context => new ImageLoader(context).Load(folder["red.png"], image));

                new ImageLoader(null).WritePPM(folder["out.ppm"], image);

                Assert.Equal("P3\n1 1\n255\n\n255 0 0  \n", File.ReadAllText(folder["out.ppm"]).Replace("\r", ""));
            }
        }

        [Fact]
        public void WideImagesWithoutScanlineMarkersAreReadFlat()
        {
            // The first pixel starts with 0, 0 rather than 2, 2, so the rows are read as plain
            // quads: red 8i at exponent 128 gives i/32, and blue 128 gives 0.5.
            var pixels = Enumerable.Range(0, 16).SelectMany(i => new byte[] { (byte)(8 * i), 0, 128, 128 });

            var image = Read(DemoSupport.Hdr(8, 2, pixels));

            var expected = Enumerable.Range(0, 16).SelectMany(i => new[] { i / 32f, 0, 0.5f });
            Assert.Equal(expected, image.FloatData);
        }
    }
}
