/*
 * Groups the property bindings that belong to a single node index inside a pattern.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class NodeBindingModel
    {
        public int NodeIndex { get; set; }
        public PropertyBindingModel[] PropertyBindings { get; set; }
    }
}
