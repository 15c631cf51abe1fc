/*
 * Hosts the MoonSharp script of a Lua export and exposes the player's services to it as functions
 * in the stubble table. The export is run once through RunCode, after which CallRunFrame invokes
 * its stubble.run_frame each frame. Nodes the script creates are tracked so that Shutdown can shut
 * them all down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MoonSharp.Interpreter;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Daltavia.Stubble.Scripting
{
    /// <summary>
    /// Runs a Lua export: the globals "platform" and "stubble" hold the player's side, and the
    /// export adds its own functions to "stubble".
    /// </summary>
    internal class ScriptManager
    {
        private readonly DemoPlayer _player;
        private readonly Script _script;
        private readonly List<CSharpNodeWrapper> _nodes = new List<CSharpNodeWrapper>();

        public ScriptManager(DemoPlayer player)
        {
            _player = player;
            // This MoonSharp setting is static and process-wide; it lets CLR objects such as the
            // platform data and node wrappers pass to Lua without registering each type.
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
            _script = new Script();
            // Lua print output goes to the player's message log.
            _script.Options.DebugPrint = player.Log.Message;

            var stubble = new Table(_script);
            stubble["queue_resource"] = (Action<string>)QueueResource;
            stubble["load_resource"] = (Func<string, bool>)LoadResource;
            stubble["create_node"] = (Func<string, CSharpNodeWrapper>)CreateNode;
            stubble["get_type"] = (Func<string, DynValue>)GetStaticType;
            stubble["get_loader"] = (Func<string, object>)GetLoader;
            stubble["get_data"] = (Func<string, object>)GetData;
            stubble["run_graph_callbacks"] = (Action<string, Table>)RunGraphCallbacks;
            _script.Globals["platform"] = player.PlatformUserData;
            _script.Globals["stubble"] = stubble;
        }

        public Table GetGlobalTable(string name) => _script.Globals.Get(name).Table;

        public void RunCode(string code, string chunkName = null) => _script.DoString(code, null, chunkName);

        /// <returns>false once the demo is over.</returns>
        public bool CallRunFrame() => _script.Call(GetGlobalTable("stubble").Get("run_frame")).CastToBool();

        public void Shutdown()
        {
            _nodes.ForEach(node => node.shutdown());
            _nodes.Clear();
        }

        /// <summary>
        /// The returned task is dropped; the load starts whenever the loading manager runs its
        /// queue.
        /// </summary>
        private void QueueResource(string path) => _player.ResourceLoaders.Load(path);

        /// <summary>
        /// Loads at once, running the pre-frame actions the loaders wait for meanwhile.
        /// </summary>
        private bool LoadResource(string path)
        {
            var loading = _player.ResourceLoaders.Load(path);
            _player.LoadingManager.StartAsync();
            // Actions queued through RunOnRenderThreadAsync run only when the pre-frame queue is
            // drained, so this loop drains it itself while waiting; it blocks the calling thread,
            // checking about every millisecond.
            while (!loading.IsCompleted)
            {
                _player.RunPreFrameActions();
                Thread.Sleep(1);
            }

            // A faulted or cancelled task gives false, as does a completed load whose result
            // reports failure.
            return loading.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && loading.Result.Success;
        }

        private CSharpNodeWrapper CreateNode(string typeName)
        {
            var target = _player.TypeRetriever.CreateObjectOfType(typeName)
                ?? throw new ArgumentException($"Unable to create a node of type '{typeName}': the type is unknown.");
            var node = new CSharpNodeWrapper(target, _player.PlatformUserData);
            // Nodes made from Lua are initialized at once, with none of the static inputs graph
            // nodes receive first.
            node.initialize();
            _nodes.Add(node);
            return node;
        }

        private DynValue GetStaticType(string typeName)
        {
            // The scripts assembly is searched before the player's own; non-public types give nil.
            var type = _player.TypeRetriever.RetrieveType(typeName) ?? typeof(DemoPlayer).Assembly.GetType(typeName);
            return type != null && type.IsPublic ? UserData.CreateStatic(type) : DynValue.Nil;
        }

        /// <summary>
        /// Matched on the class name without its namespace; the first registered match is returned.
        /// </summary>
        private object GetLoader(string shortTypeName) =>
            _player.ResourceLoaders.AllLoaders.FirstOrDefault(loader => loader.GetType().Name == shortTypeName);

        private object GetData(string name) => _player.DataSources.GetNamedDataOrDefault<object>(name);

        /// <summary>
        /// Uses the time_s that RunFrame published before the demo frame.
        /// </summary>
        private void RunGraphCallbacks(string graphName, Table graph) =>
            _player.GraphEvents.RunCallbacksFor(graphName, Runtime.ExecutionPhase.AfterNodeAnimation,
                new LuaGraphExecutionContext(graph, _player.PlatformUserData.time_s));
    }
}
