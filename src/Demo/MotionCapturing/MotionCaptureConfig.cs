/*
 * Settings bag for motion capture: pin bindings, optional positions that start as null, a preroll
 * defaulting to 3 seconds, a recording end, and two switches that default to false.
 */
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.MotionCapturing {
    public class MotionCaptureConfig {
        public PinBindings PinBindings { get; set; }
        public vec2? CalibratePosition { get; set; }
        public vec2? NodesPosition { get; set; }
        public vec2? RecordPosition { get; set; }
        public vec2? ManagePosition { get; set; }
        public float PrerollInSeconds { get; set; } = 3;
        public float RecordingEnd { get; set; }
        public bool LimitRecording { get; set; }
        public bool TouchRecording { get; set; }
    }
}
