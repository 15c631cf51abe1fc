/*
 * Drives HoboScript's line parser with handlers that only record their arguments, then loads small
 * scene scripts through HoboLoader. Each handler receives the whole split line with the keyword
 * first, and lines that cannot be dispatched are skipped.
 */
using System.Collections.Generic;
using Syvidor.Daltavia.Stubble;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Loaders;
using Syvidor.Demo.HoboLib.Objects;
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
            // The "#" keyword is registered on purpose: the comment test shows that comment lines
            // are dropped before any keyword lookup.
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
            // The lines skipped here are blank or whitespace-only lines, comments even after
            // leading blanks, the unregistered vt, and V, because keywords match case-sensitively.
            _script.ExecuteScript("\n \t\n# v 9\n  #v 8\nvt 7 7\nV 6\nv 1\n", "mesh.obj");

            Assert.Equal(new[] { new[] { "v", "1" } }, _calls);
        }

        [Fact]
        public void LightOptionsAfterShadowSoftAreRead()
        {
            using (var folder = new TempFolder(("scene.hobo", "o light\nlight omni shadow soft 256 color 1 0 0 brightness 160 falloff inversesquare 20\n")))
            using (new CurrentDirectoryScope(Build.InRepository("src/Demo")))
            {
                Light light = null;
                DemoSupport.Load(context =>
                {
                    var loader = new HoboLoader(context, new TextureLoader());
                    loader.Load(folder["scene.hobo"]);
                    light = (Light)loader.Scene.GetObject("light");
                });

                // The options that follow shadow soft, including its 256 resolution, must still be
                // parsed.
                Assert.Equal((256, 1f, 0f, 0f, 160f), (light.ShadowMapResolution, light.Color.X, light.Color.Y, light.Color.Z, light.Brightness));
            }
        }

        [Fact]
        public void AFailingSceneScriptFailsItsAsyncLoad()
        {
            using (var folder = new TempFolder(("scene.hobo", "o light\nlight omni color 1\n")))
            using (new CurrentDirectoryScope(Build.InRepository("src/Demo")))
            {
                var error = Assert.Throws<System.InvalidOperationException>(() => DemoSupport.Load(context =>
                    new HoboLoader(context, new TextureLoader()).LoadAsync(folder["scene.hobo"]).GetAwaiter().GetResult()));

                Assert.Contains("scene.hobo(2)", error.Message);
            }
        }
    }
}
