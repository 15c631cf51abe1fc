/*
 * Export counts, plus the two positions in DemoModel.Sequences used for the loading and demo
 * sequences.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class ExportSettingsModel
    {
        public int NumResourceFiles { get; set; }
        public int LoadingSequenceIdx { get; set; }
        public int DemoSequenceIdx { get; set; }
    }
}
