/*
 * A timeline: its name, its length in seconds, its tempo in beats per minute, and the tracks that
 * SequenceRunner schedules.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class SequenceModel
    {
        public string Name { get; set; }
        public double LengthInSecs { get; set; }
        public double BeatsPerMinute { get; set; }
        public TrackModel[] Tracks { get; set; }
    }
}
