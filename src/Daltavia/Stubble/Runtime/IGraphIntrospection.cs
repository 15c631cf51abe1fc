/*
 * Reports a graph's name and a read-only list of CSharpNodeDescription entries for it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    [ComVisible(false)]
    public interface IGraphIntrospection
    {
        string GraphName { get; }
        IReadOnlyList<CSharpNodeDescription> GetCSharpNodes();
    }
}
