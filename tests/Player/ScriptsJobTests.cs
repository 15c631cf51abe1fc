/*
 * Runs the built player with the demo's scripts assembly on small Lua exports and checks what it
 * prints and writes. The exports create the demo's C# nodes from Lua, follow an audio stream made
 * from a silent WAV, record video with audio, and load a PNG and an HDR image as textures.
 * MusicDemo is shared by the two audio tests. Numbers in the output are parsed with the invariant
 * culture, so the decimal point reads the same on any machine.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Syvidor.Tests.Demo;
using Xunit;

namespace Syvidor.Tests.Player
{
    /// <summary>
    /// The player with the demo's scripts assembly, as a user runs it.
    /// </summary>
    public class ScriptsJobTests
    {
        /// <summary>
        /// run_frame prints nothing and returns true until prepare_demo_run has run. After that it
        /// prints the time and the audio stream position to four decimals until the time reaches
        /// 0.4.
        /// </summary>
        private const string MusicExport = @"
function stubble.get_export_settings()
  return { use_loading_manager = true, num_resources = 1, num_resource_files = 1 }
end
function stubble.load_resources() stubble.queue_resource('music.wav') end
local playing = false
function stubble.prepare_demo_run() playing = true end
function stubble.run_frame()
  if not playing then return true end
  print(string.format('time_s %.4f position %.4f', platform.time_s, platform.AudioMan.StreamPositionInSeconds))
  return platform.time_s < 0.4
end";

        private static TempFolder MusicDemo()
        {
            var demo = new TempFolder(("demo.lua", MusicExport));
            // 88200 zero samples, passed to Build.Wav, give a silent music file.
            demo.Write("music.wav", Build.Wav(new short[44100 * 2]));
            return demo;
        }

        [Fact]
        public void LuaRunsTheScriptsNodes()
        {
            // The generator's output feeds the first logger. The second logger is disabled through
            // its enabled pin, so its input never prints. The greeter runs without inputs.
            using (var demo = new TempFolder(("demo.lua", @"
local generator = stubble.create_node('Syvidor.Demo.StringGenerator')
local logger = stubble.create_node('Syvidor.Demo.SimpleLogger')
local silent = stubble.create_node('Syvidor.Demo.SimpleLogger')
local greeter = stubble.create_node('Syvidor.Demo.My2ndClass')
function stubble.load_resource_and_render_loader() return false end
function stubble.run_frame()
  generator:set_input('numeric', 42)
  generator:execute(platform.time_s)
  logger:set_input('input', generator:get_output('output'))
  logger:execute(platform.time_s)
  silent:set_input('enabled', false)
  silent:set_input('input', 'never logged')
  silent:execute(platform.time_s)
  greeter:execute(platform.time_s)
  return platform.time_s < 0.2
end")))
            {
                var (exitCode, output) = Build.RunPlayer(demo.Path);

                Assert.True(exitCode == 0, output);
                Assert.Contains("Hook Syvidor.Demo.HoboLib.HoboHooks was added", output);
                // The hooks register these three loaders, and each is logged by its full type
                // name.
                foreach (var loader in new[] { "HoboResourceLoader", "AudioResourceLoader", "TextureResourceLoader" })
                    Assert.Contains("Registering resource loader of type Syvidor.Demo.HoboLib." + loader, output);
                // The 42 set from Lua must appear in the generated text, printed at a time below
                // 1.
                Assert.Matches(@"Hello from C# at 0\.\d+ and number 42\.", output);
                Assert.Matches(@"Greetings from C# at 0\.\d+\.", output);
                Assert.DoesNotContain("never logged", output);
            }
        }

        [Fact]
        public void TimeFollowsTheMusic()
        {
            using (var demo = MusicDemo())
            {
                var (exitCode, output) = Build.RunPlayer(demo.Path);

                Assert.True(exitCode == 0, output);
                Assert.Contains("Loaded audio stream from music.wav.", output);
                // Each printed line yields a pair of time and audio position.
                var frames = Regex.Matches(output, @"time_s ([\d.]+) position ([\d.]+)").Cast<Match>()
                    .Select(m => (time: double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), position: double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)))
                    .ToArray();
                Assert.True(frames.Length > 2, output);
                // The audio position may lead the time by up to 0.05 seconds but never lag behind
                // it.
                Assert.All(frames, f => Assert.InRange(f.position - f.time, 0, 0.05));
            }
        }

        [Fact]
        public void VideoWritesTheMusicOfItsFrames()
        {
            using (var demo = MusicDemo())
            {
                // Records at 25 frames per second into out, with frames as PNGs and the sound in
                // out/audio.wav.
                var (exitCode, output) = Build.RunPlayer(demo.Path, "--video", demo["out"], "--fps", "25");

                Assert.True(exitCode == 0, output);
                var frames = Directory.GetFiles(demo["out"], "frame_*.png").Length;
                var wav = File.ReadAllBytes(demo["out/audio.wav"]);
                // In the standard 44-byte WAV header the byte rate is the int at offset 28; 44100
                // times 4 matches 44100 Hz at four bytes per sample frame.
                var bytesPerSecond = System.BitConverter.ToInt32(wav, 28);
                Assert.Equal(44100 * 4, bytesPerSecond);
                // The data after the header must hold exactly the audio of the written frames; for
                // example, 10 frames give 10 * 176400 / 25 = 70560 bytes.
                Assert.Equal(frames * bytesPerSecond / 25, wav.Length - 44);
            }
        }

        [Fact]
        public void ImagesLoadAsTexturesOnTheRenderThread()
        {
            // Queues a PNG and an HDR image. Once loading is done it prints each texture's width,
            // height and whether its texture name is above 0, then ends.
            using (var demo = new TempFolder(("demo.lua", @"
function stubble.get_export_settings()
  return { use_loading_manager = true, num_resources = 2, num_resource_files = 2 }
end
function stubble.load_resources()
  stubble.queue_resource('images/colour.png')
  stubble.queue_resource('images/sky.hdr')
end
local loaded = false
function stubble.prepare_demo_run() loaded = true end
function stubble.run_frame()
  if not loaded then return true end
  local textures = stubble.get_loader('TextureResourceLoader')
  for _, name in ipairs({ 'colour.png', 'sky.hdr' }) do
    local texture = textures:GetTextureOrDefaultFrom(name)
    print(name .. ' ' .. texture.Width .. 'x' .. texture.Height .. ' ' .. tostring(texture.tex > 0))
  end
  return false
end")))
            {
                // A 3 by 2 bitmap saved as PNG, so its texture must report 3x2.
                using (var bitmap = new Bitmap(3, 2))
                using (var png = new MemoryStream())
                {
                    bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    demo.Write("images/colour.png", png.ToArray());
                }
                // A 2 by 1 HDR image built by DemoSupport.Hdr from the given bytes.
                demo.Write("images/sky.hdr", DemoSupport.Hdr(2, 1, new byte[] { 128, 128, 128, 129, 64, 64, 64, 128 }));

                var (exitCode, output) = Build.RunPlayer(demo.Path);

                Assert.True(exitCode == 0, output);
                // "true" means texture.tex is above 0 for both images.
                Assert.Contains("colour.png 3x2 true", output);
                Assert.Contains("sky.hdr 2x1 true", output);
            }
        }
    }
}
