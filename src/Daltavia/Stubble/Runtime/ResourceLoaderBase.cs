/*
 * Base for file loaders: subclasses name their extensions and do the actual load and unload, while
 * LoadAsync and Unload keep a thread-safe record of the loaded paths around them. Exceptions from
 * a subclass load become failure results, so callers get a result rather than a faulted task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    /// <summary>
    /// Loads the files of its extensions and keeps the paths it has loaded.
    /// </summary>
    [ComVisible(false)]
    public abstract class ResourceLoaderBase : IResourceLoader
    {
        /// <summary>
        /// Used as a set keyed by path; the value is always true.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _loadedPaths = new ConcurrentDictionary<string, bool>();

        protected ILog Log { get; }

        /// <summary>
        /// Extensions without the dot, for example "json".
        /// </summary>
        protected abstract string[] SupportedFileExtensions { get; }

        public IEnumerable<string> LoadedPaths => _loadedPaths.Keys.ToArray();

        protected ResourceLoaderBase(ILog log)
        {
            Log = log;
        }

        /// <summary>
        /// The match ignores case, so "Scene.JSON" matches "json"; a path without an extension
        /// yields an empty string.
        /// </summary>
        public bool CanLoad(string path) =>
            SupportedFileExtensions.Contains(Path.GetExtension(path).TrimStart('.'), StringComparer.OrdinalIgnoreCase);

        public async Task<ResourceLoaderResult> LoadAsync(string path, LoadingContext context)
        {
            ResourceLoaderResult result;
            try
            {
                result = await LoadInternalAsync(path, context);
            }
            catch (Exception e)
            {
                // Only the message is kept; the exception's type and stack are lost.
                result = ResourceLoaderResult.FromFailure(path, e.Message);
            }

            // A result that succeeded without a loaded resource is neither recorded nor logged.
            if (result.HasLoadedResource)
                _loadedPaths[path] = true;
            else if (!result.Success)
                Log.Error($"Unable to load resource '{path}' with {GetType().Name}: {result.ErrorMessage}");
            return result;
        }

        /// <summary>
        /// The first path is the resource's main file; the others are its dependencies.
        /// </summary>
        public virtual Task<ResourceLoaderResult> LoadFromManyAsync(string[] paths, LoadingContext context) =>
            LoadAsync(paths[0], context);

        public bool Unload(string path, string[] runtimeFileDependencyPaths)
        {
            var unloaded = UnloadInternal(path, runtimeFileDependencyPaths);
            // The path stays recorded when UnloadInternal reports false.
            if (unloaded)
                _loadedPaths.TryRemove(path, out _);
            return unloaded;
        }

        /// <summary>
        /// Only the first path is passed on, as in LoadFromManyAsync; an empty array throws.
        /// </summary>
        public bool UnloadFromMany(string[] paths, string[] runtimeFileDependencyPaths) =>
            Unload(paths[0], runtimeFileDependencyPaths);

        protected abstract Task<ResourceLoaderResult> LoadInternalAsync(string path, LoadingContext context);

        protected abstract bool UnloadInternal(string path, string[] runtimeFileDependencyPaths);
    }
}
