using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Playback.Models;

namespace Syvidor.Daltavia.Stubble.Playback
{
    // This doesn't have a real use case yet, it's just here for future transforms or so.
    internal class Pattern
    {
        public Pattern(GraphModel graph, CSharpNodeWrapper[] nodes)
        {
        }
    }
}
