/*
 * Loads .hobo scene files through HoboLoader and keeps each resulting Scene in a case-insensitive
 * map keyed by path. A load first clears any scene already at that path on the render thread while
 * the new file loads in parallel, then stores the new scene and queues its Acquire to run before a
 * frame. Unload and Dispose both go through Remove, which drops the map entry and disposes its
 * scene.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Runtime;
using Syvidor.Demo.HoboLib.Loaders;

namespace Syvidor.Demo.HoboLib
{
    public class HoboResourceLoader : ResourceLoaderBase, System.IDisposable
    {
        /// <summary>
        /// One texture loader is handed to every HoboLoader this instance creates.
        /// </summary>
        private readonly TextureLoader _textureLoader = new TextureLoader();

        /// <summary>
        /// Paths differing only in letter case share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Scene> _pathToScene =
            new ConcurrentDictionary<string, Scene>(StringComparer.OrdinalIgnoreCase);

        protected override string[] SupportedFileExtensions => new[]{"hobo"};

        public HoboResourceLoader(ILog log) : base(log){}

        public Scene GetSceneOrDefaultFrom(string path)
        {
            Scene scene;
            // Returns null for a path that has no stored scene.
            return _pathToScene.TryGetValue(path, out scene) ? scene : null;
        }

        public void Dispose()
        {
            // Keys are copied to an array first so Remove can change the dictionary during the
            // loop.
            foreach (var p in _pathToScene.Keys.ToArray()) Remove(p);
        }

        protected override async Task<ResourceLoaderResult> LoadInternalAsync(string path, LoadingContext context)
        {
            try
            {
                Log.Message($"[hobo] Loading scene at {path} ...");
                var modelLoader = new HoboLoader(context, _textureLoader);

                // Removing the old scene runs on the render thread, so its Dispose happens there,
                // while the new file loads at the same time; both must finish before the new scene
                // is stored.
                await Task.WhenAll(context.RunOnRenderThreadAsync(() => Remove(path)), modelLoader.LoadAsync(path));
                Scene scene = modelLoader.Scene;

                // TryAdd fails if another load for the same path stored a scene after the removal
                // above; that is reported as a failure with null dependencies.
                if (!_pathToScene.TryAdd(path, scene))
                {
                    Log.Error($"[hobo] Failed to load scene from {path}: file was already added.");
                    return ResourceLoaderResult.FromFailure(path, null);
                }
                // Acquire is queued on the player to run before a frame rather than called on this
                // thread.
                DemoPlayer.Instance.EnqueuePreFrameAction(()=>scene.Acquire());

                Log.Message($"[hobo] Successfully fetched {System.IO.Path.GetFileName(path)} " +
                    $"and {modelLoader.DependencyFilenames.Count()} dependencies.");

                return ResourceLoaderResult.FromSuccess(path, modelLoader.DependencyFilenames);
            }
            catch (Exception e)
            {
                Log.Error($"[hobo] Failed to load scene from {path}: {e}");
                return ResourceLoaderResult.FromFailure(path, null);
            }
        }

        protected override bool UnloadInternal(string path, string[] runtimeFileDependencyPaths)
        {
            bool removed = Remove(path);
            // Logs and returns false when the path has no stored scene.
            if (!removed) Log.Message($"[hobo] User code requested scene unload at {path} but the scene is unknown.");
            return removed;
        }

        /// <summary>
        /// Removes the entry and disposes its scene, returning whether there was one; used by load,
        /// unload and Dispose.
        /// </summary>
        private bool Remove(string path)
        {
            Scene scene;
            if (_pathToScene.TryRemove(path, out scene))
            {
                Log.Message($"[hobo] Unloading scene at {path}.");
                scene.Dispose();
                return true;
            }
            return false;
        }
    }
}
