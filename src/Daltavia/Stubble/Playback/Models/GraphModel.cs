/*
 * Serialized description of one graph: named nodes, static node values, patterns and frame steps,
 * each held as an array.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class GraphModel
    {
        public string Name { get; set; }
        public NodeModel[] Nodes { get; set; }
        public NodeValue[] StaticNodeValues { get; set; }
        public PatternModel[] Patterns { get; set; }
        public FrameStepModel[] FrameSteps { get; set; }
    }
}
