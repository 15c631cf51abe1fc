/*
 * Serialization binder that passes assembly and type names unchanged to an ITypeResolver for
 * reading, and writes only the full type name with no assembly.
 */
using System;
using Newtonsoft.Json.Serialization;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Daltavia.Stubble
{
    internal class TypeResolvingSerializationBinder : ISerializationBinder
    {
        private readonly ITypeResolver _typeResolver;

        public TypeResolvingSerializationBinder(ITypeResolver typeResolver)
        {
            _typeResolver = typeResolver;
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            return _typeResolver.Resolve(assemblyName, typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            // Without an assembly in the written name, reading depends entirely on the resolver.
            typeName = serializedType.FullName;
        }
    }
}
