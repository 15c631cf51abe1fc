// Stand-in for Daltavia, the authoring tool that can host the player: Daltavia.exe DEMO [the player's
// options]. The tool is not rebuilt: this program plays DEMO through the player's own start with a
// DaltaviaStandIn over the demo's folder as the platform's IDaltavia, and runs the tool's calls from the
// lines typed on standard input, each on the render thread before the next frame:
//   reload          the scripts were rebuilt: their hooks are added anew, the player's services kept
//   changed PATH    a project file changed

using System;
using System.Threading;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.ExtensionPoints;

namespace Syvidor.Daltavia.StandIn
{
    internal static class DaltaviaProgram
    {
        private const string Changed = "changed ";

        [STAThread]
        private static int Main(string[] args) => Demo.Run(args, (demoPath, log) => new DaltaviaStandIn(demoPath, log),
            player => new Thread(() => RunCommands(player)) { IsBackground = true }.Start());

        private static void RunCommands(DemoPlayer player)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line.Trim();
                if (command == "reload")
                    player.EnqueuePreFrameAction(() => new LifeCycleDataManager(player.LifeCycleEvents, player.Log, player.Services)
                        .UpdateData(new Type[0], new Type[0], player.TypeRetriever.AssemblyTypes));
                else if (command.StartsWith(Changed))
                    player.EnqueuePreFrameAction(() => player.LifeCycleEvents.OnFileChanged(command.Substring(Changed.Length).Trim()));
                else if (command != "")
                    player.Log.Error($"Unknown command '{command}': reload, or changed PATH.");
            }
        }
    }
}
