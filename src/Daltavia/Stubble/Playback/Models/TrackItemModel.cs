/*
 * A clip on a track that names a graph and a pattern by index. End is StartTime plus Length, so
 * start 4 with length 2 gives 6.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class TrackItemModel
    {
        public double StartTime { get; set; }
        public double Length { get; set; }
        public double End => StartTime + Length;
        public int GraphIndex { get; set; }
        public int PatternIndex { get; set; }
    }
}
