/*
 * Maps an assembly name and a type name to a runtime Type.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
    [ComVisible(false)]
    public interface ITypeResolver
    {
        System.Type Resolve(string assemblyName, string typeName);
    }
}
