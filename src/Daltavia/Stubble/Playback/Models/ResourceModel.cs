/*
 * Lists the file dependencies of one exported resource as strings.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class ResourceModel
    {
        public string[] FileDependencies { get; set; }
    }
}
