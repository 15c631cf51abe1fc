/*
 * Covers the motion capture data: JSON round trips of MotionCaptureModel, how MotionCaptureTrack
 * merges and looks up samples, and how SampleRecorder orders the samples it receives. Expected
 * arrays are built with the same Samples helper and compared element by element.
 */
using System.Linq;
using Newtonsoft.Json;
using Syvidor.Demo.MotionCapturing;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class MotionCaptureTests
    {
        private static Sample[] Samples(params (double time, float value)[] samples) =>
            samples.Select(s => new Sample(s.time, s.value)).ToArray();

        private static MotionCaptureTrack TrackOf(params (double time, float value)[] samples) =>
            new MotionCaptureTrack { NodeName = "head", PinName = "yaw", IsEnabled = true, Samples = Samples(samples) };

        [Fact]
        public void ModelRoundTripsThroughTypedJson()
        {
            var model = new MotionCaptureModel();
            model.AddTrack(TrackOf((0.5, 1f), (1.25, -2f)));
            model.AddTrack(new MotionCaptureTrack { NodeName = "jaw", PinName = "open", Samples = Samples((2, 0.75f)) });

            // As DataSourceManager.SaveData writes it.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
            // Serializing with the runtime type under TypeNameHandling.All writes the root type
            // name, so DeserializeObject can rebuild a MotionCaptureModel without being given the
            // type.
            var json = JsonConvert.SerializeObject(model, model.GetType(), settings);
            var copy = (MotionCaptureModel)JsonConvert.DeserializeObject(json, settings);

            // Tracks are compared field by field, with their samples flattened to time:value
            // strings.
            Assert.Equal(
                model.Tracks.Select(t => (t.NodeName, t.PinName, t.IsEnabled, t.Start, t.End, string.Join(" ", t.Samples.Select(s => $"{s.Time}:{s.Value}")))),
                copy.Tracks.Select(t => (t.NodeName, t.PinName, t.IsEnabled, t.Start, t.End, string.Join(" ", t.Samples.Select(s => $"{s.Time}:{s.Value}")))));
            // Times is expected to be null both on the built model and on the copy.
            Assert.All(model.Tracks.Concat(copy.Tracks), t => Assert.Null(t.Times));
        }

        [Fact]
        public void InsertedSamplesReplaceTheSpanTheyCover()
        {
            var track = TrackOf((0, 0f), (1, 1f), (2, 2f), (3, 3f));

            // The new samples span 0.5 to 2, so the old samples at 1 and 2 are dropped while those
            // at 0 and 3 are kept; a sample past the end is appended and stretches End to 4.
            track.InsertSamples(Samples((0.5, 5f), (2, 6f)));
            track.InsertSamples(Samples((4, 7f)));

            Assert.Equal(Samples((0, 0f), (0.5, 5f), (2, 6f), (3, 3f), (4, 7f)), track.Samples);
            Assert.Equal((0.0, 4.0), (track.Start, track.End));
        }

        [Fact]
        public void LookupHoldsTheEarlierSampleWithinTheRecordedRange()
        {
            var track = TrackOf((1, 10f), (2, 20f));

            // Between two samples the lookup keeps the query time but takes the earlier sample's
            // value; at the last sample it returns that sample; before the first sample, after the
            // last, or on an empty track it fails.
            Assert.True(track.TryGetSampleAt(1.5, out var between));
            Assert.True(track.TryGetSampleAt(2, out var atEnd));
            Assert.Equal((1.5, 10f, 20f), (between.Time, between.Value, atEnd.Value));
            Assert.False(track.TryGetSampleAt(0.5, out _));
            Assert.False(track.TryGetSampleAt(2.5, out _));
            Assert.False(TrackOf().TryGetSampleAt(0, out _));
        }

        [Fact]
        public void UpdatingATrackMergesIntoTheSameNodeAndPin()
        {
            var model = new MotionCaptureModel();
            model.AddOrUpdateTrack("head", "yaw", Samples((0, 1f), (1, 2f)));
            model.AddOrUpdateTrack("head", "pitch", Samples((0, 3f)));
            // This update merges the same way InsertSamples does: it covers 1 to 2, so it replaces
            // the old (1, 2) and keeps (0, 1), and the order of the pins is unchanged.
            model.AddOrUpdateTrack("head", "yaw", Samples((1, 4f), (2, 5f)));

            Assert.Equal(new[] { "yaw", "pitch" }, model.Tracks.Select(t => t.PinName));
            Assert.True(model.Tracks[0].IsEnabled);
            Assert.Equal(Samples((0, 1f), (1, 4f), (2, 5f)), model.Tracks[0].Samples);
        }

        [Fact]
        public void RecorderKeepsOneSamplePerTimeInOrder()
        {
            var recorder = new SampleRecorder(useTouchRecording: false);
            recorder.Insert(new Sample(2, 2f), isDefaultValue: false);
            recorder.Insert(new Sample(0, 0f), isDefaultValue: true);
            recorder.Insert(new Sample(1, 1f), isDefaultValue: false);
            // Inserts that arrive out of order end up sorted, and the second sample at time 2
            // replaces the first; with touch recording off, the default at time 0 is kept.
            recorder.Insert(new Sample(2, 9f), isDefaultValue: false);

            Assert.Equal(Samples((0, 0f), (1, 1f), (2, 9f)), recorder.Samples);
        }

        [Fact]
        public void TouchRecordingSkipsDefaultsUntilTheFirstSample()
        {
            var recorder = new SampleRecorder(useTouchRecording: true);
            recorder.Insert(new Sample(0, 0f), isDefaultValue: true);
            recorder.Insert(new Sample(1, 1f), isDefaultValue: false);
            // Defaults are dropped only before the first real sample, so the later default at time
            // 2 stays.
            recorder.Insert(new Sample(2, 0f), isDefaultValue: true);

            Assert.Equal(Samples((1, 1f), (2, 0f)), recorder.Samples);
        }
    }
}
