/*
 * A graph node as exported: its name, and its type as a string.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class NodeModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
