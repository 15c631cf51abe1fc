/*
 * Makes the calls an authoring tool makes into an in-process player. One test saves a motion
 * capture model as a data source with a DaltaviaStandIn tool attached. It checks the files and the
 * tool's records, then checks that saving fails in a player without a tool. One updates the
 * lifecycle hooks and checks that the audio loader is replaced and loads its file again. One
 * registers a graph callback from C# and checks that Lua's run_graph_callbacks applies it to a
 * node pin and to a Lua table; CurrentDirectoryScope makes the project folder the current
 * directory for the relative paths.
 */
using System;
using System.IO;
using System.Linq;
using Syvidor.Daltavia.StandIn;
using Syvidor.Daltavia.Stubble.ExtensionPoints;
using Syvidor.Daltavia.Stubble.Runtime;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.MotionCapturing;
using Xunit;

namespace Syvidor.Tests.Player
{
    /// <summary>
    /// The calls the authoring tool makes, with its stand-in as the tool.
    /// </summary>
    public class ToolTests
    {
        private readonly ListLog _log = new ListLog();

        [Fact]
        public void SavedDataSourcesAreRegisteredAndReadBack()
        {
            var model = new MotionCaptureModel();
            model.AddTrack(new MotionCaptureTrack { NodeName = "arm", PinName = "angle" });
            using (var project = new TempFolder())
            using (new Daltavia.Stubble.CurrentDirectoryScope(project.Path))
            {
                // Handed to the player, the tool records the project items and custom resources
                // that saving registers.
                var tool = new DaltaviaStandIn(project.Path, _log);
                using (var player = InProcessPlayer.Create(project, _log, Build.InBin("Syvidor.Demo.dll"), tool))
                {
                    // Saving writes _datasources/capture.json. The tool records that file as a
                    // project item and pairs a .res path with it as a custom resource. Reading
                    // back by name returns the track.
                    player.DataSources.SaveData(model, "capture");
                    var readBack = player.DataSources.GetNamedDataOrDefault<MotionCaptureModel>("capture");

                    Assert.True(File.Exists(project["_datasources/capture.json"]));
                    Assert.Equal(new[] { project["_datasources/capture.json"] }, tool.ProjectItems);
                    Assert.Equal((project["_datasources/capture.res"], project["_datasources/capture.json"]), tool.CustomResources.Single());
                    Assert.Equal(("arm", "angle"), (readBack.Tracks.Single().NodeName, readBack.Tracks.Single().PinName));
                }
                // A second player over the same project without a tool; saving then throws
                // ArgumentException.
                using (var player = InProcessPlayer.Create(project, _log, Build.InBin("Syvidor.Demo.dll")))
                    Assert.Throws<ArgumentException>(() => player.DataSources.SaveData(model, "capture"));
            }
        }

        [Fact]
        public void UpdatedHooksReplaceTheirLoadersAndReload()
        {
            using (var project = new TempFolder())
            using (new Daltavia.Stubble.CurrentDirectoryScope(project.Path))
            using (var player = InProcessPlayer.Create(project, _log, Build.InBin("Syvidor.Demo.dll")))
            {
                project.Write("music.wav", Build.Wav(new short[4410]));
                // Load queues music.wav, and StartAsync().Wait() finishes loading before the old
                // loader is taken.
                player.ResourceLoaders.Load("music.wav");
                player.LoadingManager.StartAsync().Wait();
                var oldLoader = player.ResourceLoaders.GetLoaderOrDefault<AudioResourceLoader>();

                // Tasks added from here on run at once, so the reload after the hook update needs
                // no StartAsync.
                player.LoadingManager.ProcessAddedTasksImmediately = true;
                // Only HoboHooks is given as a hook; the update replaces its loaders, so a new
                // AudioResourceLoader takes over.
                new LifeCycleDataManager(player.LifeCycleEvents, _log, player.Services)
                    .UpdateData(new Type[0], new Type[0], new[] { typeof(HoboHooks) });
                var newLoader = player.ResourceLoaders.GetLoaderOrDefault<AudioResourceLoader>();
                // Waits up to five seconds for the new loader to load a path; if it never does,
                // the assertions below fail.
                System.Threading.SpinWait.SpinUntil(() => newLoader.LoadedPaths.Any(), 5000);

                Assert.NotSame(oldLoader, newLoader);
                // The old loader was replaced, not kept beside the new one.
                Assert.Single(player.ResourceLoaders.AllLoaders.OfType<AudioResourceLoader>());
                Assert.Equal(new[] { "music.wav" }, newLoader.LoadedPaths);
                Assert.True(player.AudioManager.IsStreamValid);
            }
        }

        [Fact]
        public void LuaGraphsRunTheCallbacksOfTheirName()
        {
            // The graph table maps "generator" to a C# node and "lua" to a plain table with an
            // inputs.numeric.value field.
            using (var demo = new TempFolder(("demo.lua", @"
local generator = stubble.create_node('Syvidor.Demo.StringGenerator')
local graph = { generator = generator, lua = { inputs = { numeric = { value = 0 } } } }
function stubble.load_resource_and_render_loader() return false end
function stubble.run_frame()
  stubble.run_graph_callbacks('g', graph)
  generator:execute(platform.time_s)
  print(generator:get_output('output') .. ' / ' .. tostring(graph.lua.inputs.numeric.value))
  return false
end")))
            {
                // Play registers the callback for graph 'g' before the run. It sets the
                // generator's numeric pin to 5 and the Lua table's numeric to "five".
                InProcessPlayer.Play(demo, _log, Build.InBin("Syvidor.Demo.dll"), player =>
                    player.GraphEvents.RegisterCallbackFor("g", ExecutionPhase.AfterNodeAnimation, context =>
                    {
                        context.SetPinValue("generator", "numeric", 5);
                        context.SetPinValue("lua", "numeric", "five");
                    }));
            }

            // The generator's text ends with "and number 5." and the Lua value prints as "five".
            Assert.Contains(_log.Lines, line => line.EndsWith("and number 5. / five"));
        }
    }
}
