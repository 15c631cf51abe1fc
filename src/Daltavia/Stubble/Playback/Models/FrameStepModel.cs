/*
 * One step of a graph's per-frame plan: a node index, a step type and a pin name. DisplayString
 * only feeds the debugger view. Any type other than Execute or GetData is shown as an assignment.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [DebuggerDisplay("{" + nameof(DisplayString) + "}")]
    [ComVisible(false)]
    public class FrameStepModel
    {
        public int NodeIndex { get; set; }
        public FrameStepType Type { get; set; }
        public string PinName { get; set; }

        private string DisplayString
        {
            get
            {
                switch (Type)
                {
                    case FrameStepType.Execute:
                        return $"Execute node {NodeIndex}";
                    case FrameStepType.GetData:
                        return $"Get data from pin '{PinName}' of node {NodeIndex}";
                    default:
                        return $"Assign data to pin '{PinName}' of node {NodeIndex}";
                }
            }
        }
    }
}
