/*
 * Loads an assembly from a file path, finds types in it by exact full name, and can create an
 * instance of a found type with its parameterless constructor.
 */
using System;
using System.Linq;
using System.Reflection;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Daltavia.Stubble
{
    internal class StandaloneTypeRetriever : ITypeRetriever
    {
        private readonly Assembly _demoAssembly;
        /// <summary>
        /// GetTypes is called on every access, so each lookup rebuilds the full type list.
        /// </summary>
        public Type[] AssemblyTypes => _demoAssembly.GetTypes();

        public StandaloneTypeRetriever(string assemblyPath)
        {
            _demoAssembly = Assembly.LoadFile(assemblyPath);
        }

        public void RefreshState()
        {
        }

        public Type RetrieveType(string fullTypeName)
        {
            return AssemblyTypes.FirstOrDefault(tp => tp.FullName == fullTypeName);
        }

        public object CreateObjectOfType(string fullTypeName)
        {
            // An unknown name gives null instead of an exception; Activator throws if the type has
            // no public parameterless constructor.
            var tp = RetrieveType(fullTypeName);
            if (tp != null)
                return Activator.CreateInstance(tp);

            return null;
        }
    }
}
