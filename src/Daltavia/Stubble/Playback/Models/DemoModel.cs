/*
 * Root of the deserialized demo export. LoadingSequence and DemoSequence index Sequences by the
 * export settings indices and are excluded from JSON. An index outside Sequences throws
 * IndexOutOfRangeException.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class DemoModel
    {
        public GraphModel[] Graphs { get; set; }
        public SequenceModel[] Sequences { get; set; }
        public ResourceModel[] Resources { get; set; }
        public ExportSettingsModel ExportSettings { get; set; }

        [JsonIgnore]
        public SequenceModel LoadingSequence => Sequences[ExportSettings.LoadingSequenceIdx];

        [JsonIgnore]
        public SequenceModel DemoSequence => Sequences[ExportSettings.DemoSequenceIdx];
    }
}
