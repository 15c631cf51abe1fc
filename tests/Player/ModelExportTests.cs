/*
 * Plays exported demo models and checks what their graphs do. The repository's example graphs are
 * run through the player as a separate process, and the order and content of their printed lines
 * are checked. A minimal JSON model is then played frame by frame in-process, with a callback on
 * graph "main" recording each time it animates.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.Runtime;
using System.Text.RegularExpressions;
using Xunit;

namespace Syvidor.Tests.Player
{
    public class ModelExportTests
    {
        [Fact]
        public void ExampleGraphsPlayTheirSequences()
        {
            var example = Build.InRepository("examples/graphs");

            var (exitCode, output) = Build.RunPlayer(example);

            // The player's output is the assert message, so a failed run shows what it printed.
            Assert.True(exitCode == 0, output);
            var lines = output.Split('\n');
            // FindIndex returns -1 when no line matches, which fails the range checks below.
            int FirstIndexOf(string pattern) => System.Array.FindIndex(lines, l => Regex.IsMatch(l, pattern));
            // The loading graph runs at the loading progress (its item reaches past 100%, so it runs
            // however soon loading ends), the demo's main graph then takes the pattern's values as
            // the beats pass, and the greeter starts at its item's start.
            Assert.InRange(FirstIndexOf(@"and number 0\."), 0, FirstIndexOf(@"and number 1\.") - 1);
            // The "number 2" line must print at a time between 0.5 and 1 and come at or after the
            // first "number 1" line.
            Assert.InRange(FirstIndexOf(@"Hello from C# at 0\.[5-9]\d* and number 2\."), FirstIndexOf(@"and number 1\."), lines.Length);
            // The greeter's time must be either a tiny value in exponent form or a value below
            // 0.5.
            Assert.Matches(@"Greetings from C# at (\d\.\d+E-\d+|0\.[0-4]\d*)\.", lines[FirstIndexOf("Greetings")]);
            Assert.Contains("Shutting down node of type Syvidor.Demo.StringGenerator.", output);
        }

        [Fact]
        public void ModelWithoutResourcesLeavesLoadingAndPlaysItsDemoSequence()
        {
            // Sequence 0 is the 1 s loading sequence with no tracks. Sequence 1 is the 0.2 s demo,
            // with one item running graph 0 for its whole length. With no resources and
            // NumResourceFiles set to 0, there is nothing to load.
            const string model = @"{
  'Graphs': [ { 'Name': 'main', 'Nodes': [], 'FrameSteps': [] } ],
  'Sequences': [
    { 'Name': 'Loading', 'LengthInSecs': 1, 'BeatsPerMinute': 120, 'Tracks': [] },
    { 'Name': 'Demo', 'LengthInSecs': 0.2, 'BeatsPerMinute': 120,
      'Tracks': [ { 'Items': [ { 'StartTime': 0, 'Length': 0.2, 'GraphIndex': 0, 'PatternIndex': -1 } ] } ] }
  ],
  'Resources': [],
  'ExportSettings': { 'NumResourceFiles': 0, 'LoadingSequenceIdx': 0, 'DemoSequenceIdx': 1 }
}";
            var times = new List<double>();
            using (var demo = new TempFolder(("demo.json", model)))
            using (new CurrentDirectoryScope(demo.Path))
            using (var player = InProcessPlayer.Create(demo, new ListLog()))
            using (var processor = player.CreateProcessor())
            {
                player.GraphEvents.RegisterCallbackFor("main", ExecutionPhase.AfterNodeAnimation, context => times.Add(context.Time));
                var clock = Stopwatch.StartNew();
                var running = true;
                // Frames run until RunFrame returns false. The 10 s limit keeps a demo that never
                // ends from hanging the test.
                while (running && clock.Elapsed.TotalSeconds < 10)
                    running = player.RunFrame(processor);

                Assert.False(running, "The demo did not end.");
            }
            Assert.NotEmpty(times);
            // Every recorded time must lie within the demo item's 0 to 0.2 s.
            Assert.All(times, time => Assert.InRange(time, 0, 0.2));
        }
    }
}
