/*
 * Loads and unloads resources by path, either one path or many. Loading is asynchronous, takes a
 * LoadingContext and yields a ResourceLoaderResult. CanLoad answers per path, and LoadedPaths
 * exposes a sequence of paths.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    [ComVisible(false)]
    public interface IResourceLoader
    {
        IEnumerable<string> LoadedPaths { get; }

        bool CanLoad(string path);

        Task<ResourceLoaderResult> LoadAsync(string path, LoadingContext context);
        Task<ResourceLoaderResult> LoadFromManyAsync(string[] paths, LoadingContext context);

        /// <summary>
        /// Unloading also takes the runtime file dependency paths and returns a bool for the call.
        /// </summary>
        bool Unload(string path, string[] runtimeFileDependencyPaths);
        bool UnloadFromMany(string[] paths, string[] runtimeFileDependencyPaths);
    }
}
