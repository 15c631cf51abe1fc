/*
 * Sends each resource load to the first registered loader that accepts it and schedules the load
 * on the loading manager. The list is guarded by a lock and read through snapshots, so registering
 * from another thread cannot disturb a lookup in progress. A load returns a task at once, but the
 * loader only starts when the loading manager runs the queued work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Synchronization;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    /// <summary>
    /// The registered resource loaders; a load goes to the first that can load the path, as a
    /// task on the loading manager.
    /// </summary>
    [ComVisible(false)]
    public class ResourceLoaders
    {
        private readonly List<IResourceLoader> _loaders = new List<IResourceLoader>();
        private readonly LoadingManager _loadingManager;
        private readonly ILog _log;

        public IEnumerable<IResourceLoader> AllLoaders
        {
            get { lock (_loaders) return _loaders.ToArray(); }
        }

        public ResourceLoaders(LoadingManager loadingManager, ILog log)
        {
            _loadingManager = loadingManager;
            _log = log;
        }

        public void Register(IResourceLoader loader)
        {
            lock (_loaders)
                _loaders.Add(loader);
        }

        public void Unregister(IResourceLoader loader)
        {
            // The loader is disposed afterwards even when it was not in the list.
            lock (_loaders)
                _loaders.Remove(loader);
            (loader as IDisposable)?.Dispose();
        }

        public TLoader GetLoaderOrDefault<TLoader>() where TLoader : class, IResourceLoader =>
            AllLoaders.OfType<TLoader>().FirstOrDefault();

        public Task<ResourceLoaderResult> Load(string path) => LoadFromMany(new[] { path });

        /// <summary>
        /// The first path is the resource's main file and chooses the loader.
        /// </summary>
        public Task<ResourceLoaderResult> LoadFromMany(string[] paths)
        {
            // Earlier registrations win when several loaders accept the same path.
            var loader = AllLoaders.FirstOrDefault(l => l.CanLoad(paths[0]));
            if (loader == null)
            {
                var error = $"No resource loader can load '{paths[0]}'.";
                _log.Error(error);
                return Task.FromResult(ResourceLoaderResult.FromFailure(paths[0], error));
            }

            // The inner task exists only once the manager runs the queued work, so loaded is
            // unwrapped from a source that the work fills in; the manager is given the same loaded
            // task to track.
            var loading = new TaskCompletionSource<Task<ResourceLoaderResult>>();
            var loaded = loading.Task.Unwrap();
            _loadingManager.AddLoadingTask(context =>
            {
                loading.GetTaskFor(() => loader.LoadFromManyAsync(paths, context));
                return loaded;
            });
            return loaded;
        }
    }
}
