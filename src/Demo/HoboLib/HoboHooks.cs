/*
 * Replaces three resource loaders and suspends graph nodes when the host calls the matching hooks.
 * On add or update it logs, points the static Logger at the injected log, then runs
 * UpdateResourceLoader for each loader type. That method finds a registered loader whose type full
 * name matches, keeps its loaded paths, unregisters it, registers a fresh instance from the
 * factory and reloads those paths through the registry. Before graphs suspend, each graph's C#
 * nodes whose value implements ISuspendable are named in a debug line and then suspended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Demo.HoboLib
{
    [Hook]
    public class HoboHooks
    {
        private ILog _log;
        private ResourceLoaders _resourceLoaders;

        public void OnAddOrUpdate()
        {
            _log.Message($"[hobo::hook] Hook {GetType()} was added at {DateTime.Now.ToLongTimeString()}");

            // Routes the static Logger's message and error delegates to this hook's log, so Logger
            // output lands in the same sink.
            Logger.LogFunction = _log.Message;
            Logger.ErrorFunction = _log.Error;

            // Loaders are swapped one after another in this order, so they are also registered in
            // this order.
            UpdateResourceLoader(() => new HoboResourceLoader(_log));
            UpdateResourceLoader(() => new AudioResourceLoader(_log));
            UpdateResourceLoader(() => new TextureResourceLoader(_log));
        }

        public void OnLoading()
        {
            _log.Message($"[hobo::hook] Starting to load resources at {DateTime.Now.ToLongTimeString()}");
        }

        public void OnGraphsSuspending(IGraphIntrospection[] graphs)
        {
            graphs.ToList().ForEach(OnGraphSuspending);
        }

        private void OnGraphSuspending(IGraphIntrospection graph)
        {
            // The matching nodes are kept as an array so their instance names can be logged in the
            // same order as the suspendables list.
            var suspendableNodes = graph.GetCSharpNodes().Where(n => n.NodeValue is ISuspendable).ToArray();
            var suspendables = suspendableNodes.Select(n => (ISuspendable) n.NodeValue).ToList();

            if (suspendables.Any())
            {
                var namesOfSuspendables = suspendableNodes.Select(n => n.InstanceName);
                _log.Debug($"Suspending {suspendables.Count} nodes in {graph.GraphName}: " +
                           $"{string.Join(", ", namesOfSuspendables)}");
            }

            // Suspend runs only after the debug message; a graph with no suspendable nodes
            // produces neither a message nor any call.
            suspendables.ForEach(s => s.Suspend());
        }

        private void UpdateResourceLoader<TResourceLoader>(Func<TResourceLoader> loaderFactory)
            where TResourceLoader : IResourceLoader
        {
            var loadedPathsOfOldLoader = new List<string>();
            var oldResourceLoader = _resourceLoaders.AllLoaders.FirstOrDefault(IsResourceLoader<TResourceLoader>);
            if (oldResourceLoader != null)
            {
                _log?.Message($"[hobo::hook] Found old resource loader of type {typeof(TResourceLoader)}. " +
                              "Unregistering and reloading resources...");

                // ToList takes a copy of the paths before Unregister runs on the old loader.
                loadedPathsOfOldLoader = oldResourceLoader.LoadedPaths.ToList();
                _resourceLoaders.Unregister(oldResourceLoader);
            }

            _log?.Message($"[hobo::hook] Registering resource loader of type {typeof(TResourceLoader)}.");
            var newResourceLoader = loaderFactory();
            _resourceLoaders.Register(newResourceLoader);

            // Reload goes through the registry once the new loader is registered; with no old
            // loader the list is empty and nothing is loaded.
            loadedPathsOfOldLoader.ForEach(path => _resourceLoaders.Load(path));
        }

        /// <summary>
        /// Compares full type names rather than Type objects, so a loader whose type has the same
        /// name but is a different Type object still counts as the old one.
        /// </summary>
        private bool IsResourceLoader<TResourceLoader>(IResourceLoader loader) where TResourceLoader : IResourceLoader
        {
            return loader.GetType().FullName == typeof(TResourceLoader).FullName;
        }
    }
}
