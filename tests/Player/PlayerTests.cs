/*
 * Starts the built player executable on Lua exports written into temporary folders or zipped, and
 * checks its exit code, console output and the files it writes. LoadingManagerDemo gives an export
 * that queues two JSON data sources through the loading manager. It prints values from both after
 * loading, then prints the time about every 0.1 seconds until 0.6. Other exports use the legacy
 * one-call-per-file loader or clear the screen to one colour for a set number of frames. Each
 * assertion is handed the full output, so a failure shows what the player printed.
 */
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Syvidor.Tests.Player
{
    /// <summary>
    /// Runs bin/Stubble.exe on small exports, as a user starts it.
    /// </summary>
    public class PlayerTests
    {
        /// <summary>
        /// The settings declare two resources in two files. last is reset in prepare_demo_run, so
        /// time printing restarts with the demo run. run_frame returns false once time reaches 0.6,
        /// which ends playback.
        /// </summary>
        private const string LoadingManagerExport = @"
function stubble.get_export_settings()
  return { use_loading_manager = true, num_resources = 2, num_resource_files = 2 }
end
last = -1
function stubble.load_resources()
  stubble.queue_resource('_datasources/first.json')
  stubble.queue_resource('_datasources/second.json')
end
function stubble.prepare_demo_run()
  last = -1
  print('data: ' .. tostring(stubble.get_data('first')['b']) .. ' ' .. tostring(stubble.get_data('second')['c']))
end
local GL = stubble.get_type('OpenGL.GL')
function stubble.run_frame()
  GL.ClearColor(0.2, 0.4, 0.6, 1.0)
  GL.Clear(0x4000)
  if platform.time_s - last > 0.1 then
    last = platform.time_s
    print('time_s ' .. platform.time_s)
  end
  return platform.time_s < 0.6
end";

        /// <summary>
        /// The JSON uses single quotes; the tests expect get_data to read the values as 'two' and
        /// 'three'.
        /// </summary>
        private static TempFolder LoadingManagerDemo() => new TempFolder(
            ("demo.lua", LoadingManagerExport),
            ("_datasources/first.json", "{ 'b': 'two' }"),
            ("_datasources/second.json", "{ 'c': 'three' }"));

        [Fact]
        public void PlaysLuaExportFromFolder()
        {
            using (var demo = LoadingManagerDemo())
            {
                var (exitCode, output) = Build.RunPlayer(demo.Path);

                Assert.True(exitCode == 0, output);
                Assert.Contains("Hook Syvidor.Daltavia.Stubble.PlayerHook was added", output);
                Assert.Contains("data: two three", output);
                // Cuts the output at the data line, so only time lines printed after
                // prepare_demo_run are parsed.
                var demoPart = output.Substring(output.IndexOf("data: two three"));
                // The pattern takes digits, dots, E and minus, so times in exponent form parse
                // too; InvariantCulture keeps the dot as the decimal separator.
                var times = Regex.Matches(demoPart, @"time_s ([0-9.E-]+)").Cast<Match>()
                    .Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Assert.True(times.Length >= 4, output);
                Assert.Equal(times.OrderBy(t => t), times);
                // Lines print about every 0.1 seconds and the demo stops once time reaches 0.6, so
                // the last printed time lies between 0.5 and 0.6.
                Assert.InRange(times.Last(), 0.5, 0.6);
            }
        }

        [Fact]
        public void PlaysLuaExportFromZip()
        {
            using (var demo = LoadingManagerDemo())
            using (var folder = new TempFolder())
            {
                var zipPath = folder["demo.zip"];
                // Zips the same folder; given the zip path, the player must still reach the data
                // line.
                ZipFile.CreateFromDirectory(demo.Path, zipPath);

                var (exitCode, output) = Build.RunPlayer(zipPath);

                Assert.True(exitCode == 0, output);
                Assert.Contains("data: two three", output);
            }
        }

        [Fact]
        public void LegacyExportLoadsEachFileOnce()
        {
            // The legacy loader function is called again and again, loads one file per call and
            // returns true while files remain. run_frame prints c's value once and ends.
            using (var demo = new TempFolder(
                ("demo.lua", @"
local files = { '_datasources/a.json', '_datasources/b.json', '_datasources/c.json' }
local next = 1
function stubble.load_resource_and_render_loader()
  print('loaded ' .. files[next] .. ': ' .. tostring(stubble.load_resource(files[next])))
  next = next + 1
  return next <= #files
end
function stubble.run_frame()
  print('value ' .. tostring(stubble.get_data('c')['v']))
  return false
end"),
                ("_datasources/a.json", "{ 'v': 1 }"), ("_datasources/b.json", "{ 'v': 2 }"), ("_datasources/c.json", "{ 'v': 3 }")))
            {
                var (exitCode, output) = Build.RunPlayer(demo.Path);

                Assert.True(exitCode == 0, output);
                Assert.Contains("via the legacy loading mechanism", output);
                foreach (var name in new[] { "a", "b", "c" })
                {
                    Assert.Contains($"loaded _datasources/{name}.json: true", output);
                    // The player's own "Loaded" line, with a capital L, must appear exactly once
                    // per file, so no file loads twice; the escaped dot matches only a dot.
                    Assert.Single(Regex.Matches(output, $@"Loaded _datasources/{name}\.json"));
                }
                Assert.Contains("value 3", output);
            }
        }

        [Fact]
        public void TraceHoldsTheIoEvents()
        {
            using (var demo = LoadingManagerDemo())
            {
                var tracePath = demo["t.json"];

                var (exitCode, output) = Build.RunPlayer(demo.Path, "--trace", tracePath);

                Assert.True(exitCode == 0, output);
                // Takes the events of category IO from the traceEvents array; their distinct
                // names, sorted, must be exactly the two queued data sources.
                var events = JObject.Parse(File.ReadAllText(tracePath))["traceEvents"];
                var ioNames = events.Where(e => (string)e["cat"] == "IO").Select(e => (string)e["name"]).Distinct();
                Assert.Equal(new[] { "_datasources/first.json", "_datasources/second.json" }, ioNames.OrderBy(n => n));
            }
        }

        [Fact]
        public void VideoWritesOnePngPerFrame()
        {
            // run_frame returns true on its first ten calls and false on the eleventh, and the
            // test expects ten PNGs, numbered 000000 to 000009.
            using (var demo = new TempFolder(("demo.lua", @"
local GL = stubble.get_type('OpenGL.GL')
local frames = 0
function stubble.load_resource_and_render_loader() return false end
function stubble.run_frame()
  frames = frames + 1
  GL.ClearColor(1.0, 0.5, 0.0, 1.0)
  GL.Clear(0x4000)
  return frames <= 10
end")))
            {
                var videoPath = demo["out"];

                var (exitCode, output) = Build.RunPlayer(demo.Path, "--video", videoPath, "--fps", "30");

                Assert.True(exitCode == 0, output);
                var frames = Directory.GetFiles(videoPath, "frame_*.png").OrderBy(f => f).ToArray();
                Assert.Equal(10, frames.Length);
                Assert.EndsWith("frame_000009.png", frames.Last());
                using (var frame = new Bitmap(frames.Last()))
                {
                    var pixel = frame.GetPixel(frame.Width / 2, frame.Height / 2);
                    // The clear colour 1.0, 0.5, 0.0 is read back at the centre pixel as the bytes
                    // 255, 128 and 0.
                    Assert.Equal((255, 128, 0), (pixel.R, pixel.G, pixel.B));
                }
            }
        }

        [Fact]
        public void FolderWithoutExportEndsWithExitCode1()
        {
            using (var demo = new TempFolder(("readme.txt", "no export here")))
            {
                // The folder holds only a text file, so the player ends with code 1 and names both
                // export files it looked for.
                var (exitCode, output) = Build.RunPlayer(demo.Path);

                Assert.Equal(1, exitCode);
                Assert.Contains("holds neither demo.lua nor demo.json", output);
            }
        }
    }
}
