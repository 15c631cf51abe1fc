using System;
using System.IO;
using System.IO.Compression;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// Starts the player: Stubble.exe DEMO, where DEMO is a folder or a .zip holding demo.lua or
    /// demo.json. Esc or closing the window ends the run.
    /// </summary>
    internal static class Demo
    {
        private const int WindowWidth = 1280;
        private const int WindowHeight = 720;

        [STAThread]
        private static int Main(string[] args) => Run(args, null, null);

        /// <summary>
        /// Plays the demo the arguments name. A host (the authoring tool) hands in the IDaltavia it
        /// makes for the demo's path, and is handed the player once it has started.
        /// </summary>
        internal static int Run(string[] args, Func<string, ILog, IDaltavia> createHost, Action<DemoPlayer> onStarted)
        {
            var log = new ConsoleLog();
            DemoArguments arguments;
            try
            {
                arguments = DemoArguments.Parse(args);
            }
            catch (ArgumentException e)
            {
                log.Error(e.Message);
                log.Message(DemoArguments.Usage);
                return 1;
            }

            var fileSystem = OpenFileSystem(arguments.DemoPath);
            try
            {
                if (!fileSystem.DoesExist(DemoPlayer.LuaExportPath) && !fileSystem.DoesExist(DemoPlayer.ModelExportPath))
                {
                    log.Error($"'{arguments.DemoPath}' holds neither {DemoPlayer.LuaExportPath} nor {DemoPlayer.ModelExportPath}.");
                    return 1;
                }

                Play(arguments, fileSystem, log, createHost?.Invoke(arguments.DemoPath, log), onStarted);
                return 0;
            }
            finally
            {
                (fileSystem as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// A folder becomes the current directory, since the file system and the loaders resolve
        /// paths against it.
        /// </summary>
        private static IFileSystem OpenFileSystem(string demoPath)
        {
            if (Directory.Exists(demoPath))
            {
                Environment.CurrentDirectory = demoPath;
                return new LocalFileSystem(demoPath);
            }

            return new ZipArchiveFileSystem(ZipFile.OpenRead(demoPath));
        }

        private static void Play(DemoArguments arguments, IFileSystem fileSystem, ILog log, IDaltavia host, Action<DemoPlayer> onStarted)
        {
            using (var window = new GameWindow(WindowWidth, WindowHeight, GraphicsMode.Default, "Stubble",
                       GameWindowFlags.FixedWindow, DisplayDevice.Default, 4, 3, GraphicsContextFlags.ForwardCompatible))
            {
                var size = window.ClientSize;
                var platform = new PlatformUserData
                {
                    resolution = new vec2(size.Width, size.Height),
                    render_resolution = new vec2(arguments.Width ?? size.Width, arguments.Height ?? size.Height),
                    input = new LuaInputSource(key => window.Keyboard[key]),
                    daltavia = host,
                };

                using (var player = new DemoPlayer(arguments, fileSystem, log, platform, window.WindowInfo.Handle))
                using (var processor = player.CreateProcessor())
                {
                    onStarted?.Invoke(player);
                    window.Visible = true;
                    while (window.Exists)
                    {
                        window.ProcessEvents();
                        if (!window.Exists || window.Keyboard[Key.Escape] || !player.RunFrame(processor))
                            break;
                        window.SwapBuffers();
                    }
                }
            }
        }
    }
}
