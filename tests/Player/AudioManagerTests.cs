/*
 * Runs a fresh AudioManager per test over WAV data built from a known stereo ramp. The tests check
 * decode-only reading, the position of a playing stream, and the refusal of data that is not a
 * WAV. xUnit creates the class once per test, so Initialize in the constructor pairs with Shutdown
 * in Dispose for every test.
 */
using System;
using System.Linq;
using System.Threading;
using Syvidor.Daltavia.Stubble;
using Xunit;

namespace Syvidor.Tests.Player
{
    public class AudioManagerTests : IDisposable
    {
        private readonly ListLog _log = new ListLog();
        private readonly AudioManager _audio;
        // Half a second of stereo frames: left counts up, right counts down.
        private readonly short[] _samples = Enumerable.Range(0, 22050).SelectMany(i => new[] { (short)i, (short)-i }).ToArray();

        public AudioManagerTests()
        {
            _audio = new AudioManager(_log, IntPtr.Zero);
            _audio.Initialize();
        }

        public void Dispose() => _audio.Shutdown();

        [Fact]
        public void DecodeOnlyStreamHandsOutItsSamples()
        {
            _audio.CreateStreamInDecodeOnlyMode = true;

            Assert.True(_audio.LoadStream(Build.Wav(_samples), "music.wav"));
            // 0.25 s is 11025 frames × 2 channels × 2 bytes = 44100 bytes, so each read fills
            // 22050 shorts.
            var bytes = _audio.GetNumberOfBytesIn(0.25);
            var first = new short[bytes / 2];
            var second = new short[bytes / 2];
            _audio.GetSamples(bytes, ref first);
            // Consecutive reads continue where the last one stopped, so the two reads together
            // cover the whole half second and leave the position at 0.5.
            _audio.GetSamples(bytes, ref second);

            Assert.Equal(0.5, _audio.StreamLength, 6);
            Assert.Equal(44100, bytes);
            Assert.Equal(_samples.Take(first.Length), first);
            Assert.Equal(_samples.Skip(first.Length).Take(second.Length), second);
            Assert.Equal(0.5, _audio.StreamPositionInSeconds, 6);
        }

        [Fact]
        public void PlayingStreamMovesWithTheClock()
        {
            Assert.True(_audio.LoadStream(Build.Wav(_samples), "music.wav"));

            _audio.IsPlaying = true;
            Thread.Sleep(150);
            var position = _audio.StreamPositionInSeconds;
            _audio.IsPlaying = false;

            // After sleeping 150 ms the position should be about 0.15. The wide range allows for
            // thread and audio start-up timing.
            Assert.InRange(position, 0.1, 0.45);
        }

        [Fact]
        public void OtherFormatsFailToLoad()
        {
            // Four arbitrary bytes under an .mp3 name must fail, leave no valid stream, and log
            // the file name.
            Assert.False(_audio.LoadStream(new byte[] { 1, 2, 3, 4 }, "music.mp3"));

            Assert.False(_audio.IsStreamValid);
            Assert.Contains("Could not load BASS stream from file music.mp3", _log.Text);
        }
    }
}
