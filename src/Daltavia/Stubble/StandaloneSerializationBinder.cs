/*
 * Binds JSON type names to .NET types without an external resolver: the assembly name is ignored
 * when reading, and only the full type name is written.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Serialization;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Daltavia.Stubble
{
    internal class StandaloneSerializationBinder : ISerializationBinder
    {
        public Type BindToType(string assemblyName, string typeName)
        {
            return Resolve(typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            // Written names carry no assembly, so reading them back depends on the name-only
            // resolution in Resolve.
            typeName = serializedType.FullName;
        }

        public Type Resolve(string typeName)
        {
            // The assembly part of the name is mapped to DemoPlayer's assembly, and the type
            // itself is looked up by name through Type.GetType.
            return Type.GetType(typeName, ResolveAssembly, ResolveType);
        }

        private static Assembly ResolveAssembly(AssemblyName asmName)
        {
            // Since we package that lot
            return typeof(DemoPlayer).Assembly;
        }

        private Type ResolveType(Assembly asm, string typeName, bool caseInsensitive)
        {
            return Type.GetType(typeName);
        }
    }
}
