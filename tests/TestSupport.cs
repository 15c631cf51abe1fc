using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Xunit;

// The player is a singleton and the loaders resolve paths against the current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syvidor.Tests
{
    internal class ListLog : ILog
    {
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();
        public string Text => string.Join("\n", Lines);

        public void Message(string text) => Lines.Enqueue(text);
        public void Error(string text) => Lines.Enqueue("Error: " + text);
        public void Debug(string text) => Lines.Enqueue("Debug: " + text);
    }

    /// <summary>
    /// A fresh folder under the temp directory, filled with the files given.
    /// </summary>
    internal class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "stubble-test-" + Guid.NewGuid().ToString("N"));

        public TempFolder(params (string name, string text)[] files)
        {
            Directory.CreateDirectory(Path);
            foreach (var (name, text) in files)
                Write(name, Encoding.UTF8.GetBytes(text));
        }

        public string this[string name] => System.IO.Path.Combine(Path, name);

        public void Write(string name, byte[] data)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this[name]));
            File.WriteAllBytes(this[name], data);
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    internal static class Build
    {
        /// <summary>
        /// The folder all projects build into, beside Stubble.exe.
        /// </summary>
        public static string BinDirectory => System.IO.Path.GetDirectoryName(typeof(Build).Assembly.Location);

        public static string InBin(string name) => System.IO.Path.Combine(BinDirectory, name);

        /// <summary>
        /// A path in the repository, which holds bin/.
        /// </summary>
        public static string InRepository(string path) => System.IO.Path.GetFullPath(System.IO.Path.Combine(BinDirectory, "..", path));

        /// <summary>
        /// Runs the player as its users do, on the X display the tests run under.
        /// </summary>
        public static (int exitCode, string output) RunPlayer(params string[] args)
        {
            var start = new ProcessStartInfo("mono", "\"" + InBin("Stubble.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "The player did not end.");
                return (process.ExitCode, output + error.Result);
            }
        }

        /// <summary>
        /// A 16-bit PCM WAV of the given frames (one short per channel each).
        /// </summary>
        public static byte[] Wav(short[] samples, int channels = 2, int frequency = 44100)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(frequency);
                writer.Write(frequency * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (var sample in samples)
                    writer.Write(sample);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// The player without a window: a test runs its frames with RunFrame.
    /// </summary>
    internal static class InProcessPlayer
    {
        public static DemoPlayer Create(TempFolder demo, ILog log, string scriptsPath = null, IDaltavia tool = null) =>
            new DemoPlayer(
                new DemoArguments { DemoPath = demo.Path, ScriptsPath = scriptsPath ?? Build.InBin("Bass.Net.dll") },
                new LocalFileSystem(demo.Path),
                log,
                new PlatformUserData { resolution = new vec2(64, 64), render_resolution = new vec2(64, 64), input = new LuaInputSource(key => false), daltavia = tool },
                IntPtr.Zero);

        /// <summary>
        /// Plays the demo in the folder to its end, with the folder as the current directory.
        /// </summary>
        public static void Play(TempFolder demo, ILog log, string scriptsPath = null, Action<DemoPlayer> prepare = null)
        {
            using (new CurrentDirectoryScope(demo.Path))
            using (var player = Create(demo, log, scriptsPath))
            {
                prepare?.Invoke(player);
                using (var processor = player.CreateProcessor())
                {
                    while (player.RunFrame(processor))
                    {
                    }
                }
            }
        }
    }
}
