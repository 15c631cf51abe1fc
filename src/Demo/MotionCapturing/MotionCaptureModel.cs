/*
 * Holds the recorded tracks, each identified by a node name and a pin name. Tracks hands out a
 * copy, so edits to the returned array do not reach the model, while assigning the property
 * replaces the whole list.
 */
using System.Collections.Generic;
using System.Linq;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.MotionCapturing {
    public class MotionCaptureModel {
        private readonly List<MotionCaptureTrack> _tracks = new List<MotionCaptureTrack>();

        public MotionCaptureTrack[] Tracks {
            get => _tracks.ToArray();
            set {
                _tracks.Clear();
                _tracks.AddRange(value);
            }
        }

        public void AddTrack(MotionCaptureTrack track) {
            _tracks.Add(track);
        }

        public bool RemoveTrack(MotionCaptureTrack track) {
            return _tracks.Remove(track);
        }

        /// <summary>
        /// The first track matching both names receives the samples through InsertSamples. Without
        /// a match, a new enabled track is created from a copy of samples. AddTrack does not check
        /// for duplicates, so only the earliest match is ever updated here.
        /// </summary>
        public void AddOrUpdateTrack(string nodeName, string pinName, IReadOnlyList<Sample> samples) {
            var track = GetTrackOrDefault(nodeName, pinName);
            if (track == null)
                _tracks.Add(new MotionCaptureTrack {
                    NodeName = nodeName,
                    PinName = pinName,
                    IsEnabled = true,
                    Samples = samples.ToArray(),
                });
            else
                track.InsertSamples(samples);
        }

        private MotionCaptureTrack GetTrackOrDefault(string nodeName, string pinName) {
            return _tracks.FirstOrDefault(t => t.NodeName == nodeName && t.PinName == pinName);
        }
    }
}
