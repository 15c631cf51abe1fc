/*
 * Covers finding hooks among types, creating them with services, and delivering lifecycle events
 * to them. The [Hook] classes here are fixtures. InjectedHook has a default constructor and
 * receives services through its members. ConstructedHook takes the loaders in its constructor.
 * UnconstructibleHook only takes a string. AbstractHook and PlainClass must be filtered out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.ExtensionPoints;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Runtime;
using Xunit;

namespace Syvidor.Tests.Player
{
    [Hook]
    public class InjectedHook
    {
        /// <summary>
        /// This is private and has no setter, yet the activator fills it, as the check on Log
        /// shows.
        /// </summary>
        private ILog _log;
        public ResourceLoaders Loaders { get; set; }
        public int TimesAdded;
        public IGraphIntrospection[] Suspended;

        public ILog Log => _log;
        public void OnAddOrUpdate() => TimesAdded++;
        public void OnGraphsSuspending(IGraphIntrospection[] graphs) => Suspended = graphs;
    }

    [Hook]
    public class ConstructedHook
    {
        public ResourceLoaders Loaders { get; }
        public ILog Log;
        public ConstructedHook(ResourceLoaders loaders) => Loaders = loaders;
    }

    [Hook]
    public class UnconstructibleHook
    {
        public UnconstructibleHook(string name) { }
    }

    [Hook]
    public abstract class AbstractHook { }

    public class PlainClass { }

    public class HookTests
    {
        /// <summary>
        /// This is a minimal graph with no C# nodes, used only as an event argument.
        /// </summary>
        private class Graph : IGraphIntrospection
        {
            public string GraphName => "g";
            public IReadOnlyList<CSharpNodeDescription> GetCSharpNodes() => new CSharpNodeDescription[0];
        }

        private readonly ListLog _log = new ListLog();
        private readonly ResourceLoaders _loaders;

        public HookTests()
        {
            // The loaders sit on a loading manager over the current directory that runs work with
            // Task.Run; nothing is loaded in these tests.
            _loaders = new ResourceLoaders(new LoadingManager(new LocalFileSystem("."), _log, a => Task.Run(a)), _log);
        }

        [Fact]
        public void OnlyConcreteClassesMarkedAsHooksAreHooks()
        {
            var types = new[] { typeof(InjectedHook), typeof(AbstractHook), typeof(PlainClass), typeof(ConstructedHook) };

            // The result keeps the input order and leaves out the abstract and unmarked types.
            Assert.Equal(new[] { typeof(InjectedHook), typeof(ConstructedHook) }, HookIntrospection.GetIntrospectedHookTypes(types));
        }

        [Fact]
        public void ServicesGoIntoTheFieldsOrTheConstructor()
        {
            var activator = new ObjectActivator(_log, _log, _loaders);

            var injected = (InjectedHook)activator.Instantiate(typeof(InjectedHook));
            var constructed = (ConstructedHook)activator.Instantiate(typeof(ConstructedHook));

            Assert.Same(_log, injected.Log);
            Assert.Same(_loaders, injected.Loaders);
            Assert.Same(_loaders, constructed.Loaders);
            // Services are set into members only when the constructor took none.
            Assert.Null(constructed.Log);
        }

        [Fact]
        public void AHookWithoutFittingConstructorIsLoggedAndDropped()
        {
            var activator = new ObjectActivator(_log, _log, _loaders);

            // A hook that cannot be constructed yields null instead of an exception, and the
            // reason is logged.
            Assert.Null(activator.Instantiate(typeof(UnconstructibleHook)));
            Assert.Contains("no fitting public constructor", _log.Text);
        }

        [Fact]
        public void EventsReachTheHooksHandlers()
        {
            var events = new LifeCycleEvents(_log);
            var hook = new InjectedHook();
            var graphs = new IGraphIntrospection[] { new Graph(), new Graph() };

            // Adding the hook triggers OnAddOrUpdate once. After RemoveHooksFor, the second event
            // with an empty array must not reach it, so Suspended still holds the first array.
            events.AddHook(hook);
            events.OnGraphsSuspending(graphs);
            events.RemoveHooksFor(typeof(InjectedHook));
            events.OnGraphsSuspending(new IGraphIntrospection[0]);

            Assert.Equal(1, hook.TimesAdded);
            Assert.Same(graphs, hook.Suspended);
        }
    }
}
