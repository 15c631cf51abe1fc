using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Syvidor.Tests.Player
{
    /// <summary>
    /// Plays the example demo in src/Demo, as the README does, into video frames.
    /// </summary>
    public class ExampleDemoTests
    {
        [Fact]
        public void ExampleDemoRendersItsSceneAndRunsItsNodes()
        {
            var demoPath = Build.InRepository("src/Demo");
            using (var video = new TempFolder())
            {
                var (exitCode, output) = Build.RunPlayer(demoPath, "--video", video.Path, "--fps", "10");

                Assert.True(exitCode == 0, output);
                Assert.Matches(@"\[hobo\] Successfully fetched scene\.hobo and [1-9][0-9]* dependencies\.", output);
                Assert.Contains("Hello from C# at 0 and number 42.", output);

                var frames = Directory.GetFiles(video.Path, "frame_*.png").OrderBy(f => f).ToArray();
                Assert.True(frames.Length >= 50, $"{frames.Length} frames");
                using (var frame = new Bitmap(frames[frames.Length - 5]))
                {
                    var pixels = (from y in Enumerable.Range(0, frame.Height / 4)
                                  from x in Enumerable.Range(0, frame.Width / 4)
                                  select frame.GetPixel(x * 4, y * 4)).ToArray();
                    // The sky, light and bluish, above everything.
                    var sky = frame.GetPixel(frame.Width / 2, frame.Height / 20);
                    Assert.True(sky.B > sky.R && sky.GetBrightness() > 0.6f, $"sky {sky}");
                    // The red ball, unlike anything in the sky or on the floor.
                    Assert.True(pixels.Count(p => p.R > p.G + 60 && p.R > p.B + 60) > pixels.Length / 200, "no ball");
                    // Neither black nor one colour: the lit, checkered floor has light and dark blue squares.
                    Assert.InRange(pixels.Average(p => p.GetBrightness()), 0.3, 0.9);
                    Assert.True(pixels.Select(p => (p.R / 16, p.G / 16, p.B / 16)).Distinct().Count() > 50, "too few colours");
                }
            }
        }
    }
}
