/*
 * One pattern: its row count, its lines per beat, and the node bindings that hold its cell
 * entries.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class PatternModel
    {
        public int RowCount { get; set; }
        public int LinesPerBeat { get; set; }
        public NodeBindingModel[] NodeBindings { get; set; }
    }
}
