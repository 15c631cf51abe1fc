using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Syvidor.Tests.Player
{
    public class ModelExportTests
    {
        [Fact]
        public void ExampleGraphsPlayTheirSequences()
        {
            var example = Path.GetFullPath(Path.Combine(Build.BinDirectory, "..", "examples", "graphs"));

            var (exitCode, output) = Build.RunPlayer(example);

            Assert.True(exitCode == 0, output);
            var lines = output.Split('\n');
            int FirstIndexOf(string pattern) => System.Array.FindIndex(lines, l => Regex.IsMatch(l, pattern));
            // The loading graph runs at the loading progress (its item reaches past 100%, so it runs
            // however soon loading ends), the demo's main graph then takes the pattern's values as
            // the beats pass, and the greeter starts at its item's start.
            Assert.InRange(FirstIndexOf(@"and number 0\."), 0, FirstIndexOf(@"and number 1\.") - 1);
            Assert.InRange(FirstIndexOf(@"Hello from C# at 0\.[5-9]\d* and number 2\."), FirstIndexOf(@"and number 1\."), lines.Length);
            Assert.Matches(@"Greetings from C# at (\d\.\d+E-\d+|0\.[0-4]\d*)\.", lines[FirstIndexOf("Greetings")]);
            Assert.Contains("Shutting down node of type Syvidor.Demo.StringGenerator.", output);
        }
    }
}
