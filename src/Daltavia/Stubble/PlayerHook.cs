/*
 * Hook that, whenever it is added or updated, logs the time and registers a new JSON resource
 * loader built from its log and type resolver.
 */
using System;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble
{
    [Hook]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PlayerHook
    {
        private ILog _log;
        private ResourceLoaders _resourceLoaders;
        private ITypeResolver _typeResolver;

        public void OnAddOrUpdate()
        {
            _log?.Message(string.Format(
                                    "[hobo::hook] Hook {0} was added at {1}",
                                    GetType(),
                                    DateTime.Now.ToLongTimeString()));
            // Each call registers a separate loader instance.
            _resourceLoaders.Register(new JsonResourceLoader(_log, _typeResolver));
        }
    }
}
