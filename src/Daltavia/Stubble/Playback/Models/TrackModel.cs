/*
 * A track holds only its items; SequenceRunner runs items from all tracks together.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class TrackModel
    {
        public TrackItemModel[] Items { get; set; }
    }
}
