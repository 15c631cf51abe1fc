using System.Collections.Generic;
using Syvidor.Demo.HoboLib;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class HoboScriptTests
    {
        private readonly List<string[]> _calls = new List<string[]>();
        private readonly HoboScript _script = new HoboScript(null);

        public HoboScriptTests()
        {
            _script.Register("v", Record);
            _script.Register("#", Record);
        }

        private string Record(HoboScript hobo, string[] args)
        {
            _calls.Add(args);
            return null;
        }

        [Fact]
        public void ArgumentsAreSplitOnBlanksAndCrlfEndingsDropped()
        {
            _script.ExecuteScript("v 1\t 2  3\r\nv\t4 5 6\r\n", "mesh.obj");

            Assert.Equal(new[] { new[] { "v", "1", "2", "3" }, new[] { "v", "4", "5", "6" } }, _calls);
        }

        [Fact]
        public void BlankLinesCommentsAndUnknownKeywordsAreSkipped()
        {
            _script.ExecuteScript("\n \t\n# v 9\n  #v 8\nvt 7 7\nV 6\nv 1\n", "mesh.obj");

            Assert.Equal(new[] { new[] { "v", "1" } }, _calls);
        }
    }
}
