/*
 * Looks up types by full name and creates their objects; the graph runner and Lua scripts use it
 * to build nodes and to reach static types.
 */
using System;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
    [ComVisible(false)]
    public interface ITypeRetriever
    {
        void RefreshState();
        Type RetrieveType(string fullTypeName);
        object CreateObjectOfType(string fullTypeName);
    }
}
