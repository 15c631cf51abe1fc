/*
 * An entry of GraphModel.StaticNodeValues: a named value attached to the node at NodeIndex.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class NodeValue
    {
        public string Name { get; set; }
        public int NodeIndex { get; set; }
        public object Value { get; set; }
    }
}
