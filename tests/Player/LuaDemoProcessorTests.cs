/*
 * Plays Lua demos in-process from a temp folder and checks which loading path the script selects.
 * If get_export_settings returns use_loading_manager, resources are queued in load_resources and
 * loaded by the loading manager before prepare_demo_run. Otherwise load_resource_and_render_loader
 * is called until it returns false. The tests read their results back from lines the scripts print
 * to the log.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace Syvidor.Tests.Player
{
    public class LuaDemoProcessorTests
    {
        [Fact]
        public void LoadingManagerExportSeesProgressAsTime()
        {
            var log = new ListLog();
            // The data source is queued by its path and then read back with get_data('d'). Until
            // prepare_demo_run has run, run_frame prints platform.time_s and returns true to
            // continue. After that, frames 1 and 2 return true and frame 3 ends the demo.
            using (var demo = new TempFolder(("_datasources/d.json", "{ 'v': 7 }"), ("demo.lua", @"
local prepared = false
local frames = 0
function stubble.get_export_settings()
  return { use_loading_manager = true, num_resources = 1, num_resource_files = 1 }
end
function stubble.load_resources() stubble.queue_resource('_datasources/d.json') end
function stubble.prepare_demo_run()
  prepared = true
  print('prepared ' .. tostring(stubble.get_data('d')['v']))
end
function stubble.run_frame()
  if not prepared then
    print('loading ' .. platform.time_s)
    return true
  end
  frames = frames + 1
  return frames < 3
end")))
            {
                InProcessPlayer.Play(demo, log);
            }

            var lines = log.Lines.ToArray();
            // This takes the text after the 8-character "loading " prefix and parses it with the
            // invariant culture to match the script's number format.
            var loadingTimes = lines.Where(l => l.StartsWith("loading ")).Select(l => double.Parse(l.Substring(8), CultureInfo.InvariantCulture)).ToArray();
            Assert.Contains("Loading the demo via loading manager.", lines);
            Assert.NotEmpty(loadingTimes);
            // The printed loading times must never decrease and must stay between 0 and 10.
            Assert.Equal(loadingTimes.OrderBy(t => t), loadingTimes);
            Assert.All(loadingTimes, t => Assert.InRange(t, 0, 10));
            // prepare_demo_run must run exactly once, after the JSON value is available.
            Assert.Single(lines, "prepared 7");
        }

        [Fact]
        public void LegacyExportLoadsUntilItsLoaderIsDone()
        {
            var log = new ListLog();
            // The first call loads an existing file and prints true, the second asks for a missing
            // one and prints false, and the third returns false to end loading. run_frame then
            // sees 3 calls and the loaded value 7, and returns false to stop.
            using (var demo = new TempFolder(("_datasources/d.json", "{ 'v': 7 }"), ("demo.lua", @"
local calls = 0
function stubble.load_resource_and_render_loader()
  calls = calls + 1
  if calls == 1 then print('first ' .. tostring(stubble.load_resource('_datasources/d.json'))) end
  if calls == 2 then print('missing ' .. tostring(stubble.load_resource('_datasources/none.json'))) end
  return calls < 3
end
function stubble.run_frame()
  print('calls ' .. calls .. ', value ' .. tostring(stubble.get_data('d')['v']))
  return false
end")))
            {
                InProcessPlayer.Play(demo, log);
            }

            var lines = log.Lines.ToArray();
            Assert.Contains("Loading the demo via the legacy loading mechanism.", lines);
            Assert.Contains("first true", lines);
            Assert.Contains("missing false", lines);
            Assert.Contains("calls 3, value 7", lines);
        }

        [Fact]
        public void LegacyExportWithoutItsLoaderIsRefused()
        {
            using (var demo = new TempFolder(("demo.lua", "function stubble.run_frame() return false end")))
            {
                // A script with neither export settings nor the legacy loader function is refused
                // with an ArgumentException.
                var error = Assert.Throws<System.ArgumentException>(() => InProcessPlayer.Play(demo, new ListLog()));

                Assert.StartsWith("The loaded script has no function called 'load_resource_and_render_loader'", error.Message);
            }
        }
    }
}
