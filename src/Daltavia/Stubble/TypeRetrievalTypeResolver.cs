/*
 * Resolves type names through three lookups in order (the type retriever, then Type.GetType, then
 * DemoPlayer's assembly), and the first non-null result wins. The assembly name argument is
 * ignored, and any assembly named inside the type name is mapped to DemoPlayer's assembly.
 */
using System;
using System.Reflection;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Daltavia.Stubble
{
    internal class TypeRetrievalTypeResolver : ITypeResolver
    {
        private readonly ITypeRetriever _typeRetriever;

        public TypeRetrievalTypeResolver(ITypeRetriever typeRetriever)
        {
            _typeRetriever = typeRetriever;
        }

        public Type Resolve(string assemblyName, string typeName)
        {
            return Type.GetType(typeName, ResolveAssembly, ResolveType);
        }

        private static Assembly ResolveAssembly(AssemblyName asmName)
        {
            // Since we package that lot
            return typeof(DemoPlayer).Assembly;
        }

        private Type ResolveType(Assembly asm, string typeName, bool caseInsensitive)
        {
            // Example: a type found only in the retrieved assembly resolves at the first step,
            // while System.String is not found there and falls through to Type.GetType.
            var res = ResolveFromTypeRetriever(typeName);
            if (res == null)
                res = Type.GetType(typeName);
            if (res == null)
                res = typeof(DemoPlayer).Assembly.GetType(typeName);

            return res;
        }

        private Type ResolveFromTypeRetriever(string typeName)
        {
            return _typeRetriever.RetrieveType(typeName);
        }
    }
}
