/*
 * Runs graphs and sequences in-process against a player created in a temporary folder. Each test
 * builds a GraphModel of PassNode or SuspendableNode objects, which Retriever creates by type
 * name, and drives it frame by frame through GraphRunner or SequenceRunner. PassNode records every
 * input it sees and outputs it plus one, so its Seen list shows which values reached a node and in
 * what order. The shared CSharpGraphEvents registry carries callbacks into the runners, and the
 * player and folder are disposed after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.ExtensionPoints;
using Syvidor.Daltavia.Stubble.Playback;
using Syvidor.Daltavia.Stubble.Playback.Models;
using Syvidor.Daltavia.Stubble.Runtime;
using Syvidor.Demo.HoboLib;
using Xunit;

namespace Syvidor.Tests.Player
{
    /// <summary>
    /// Node used by every graph here: Execute records its value input in Seen, then writes that
    /// value plus one to its output, so a GetData/SetData pair passes one more to the next node.
    /// </summary>
    public class PassNode
    {
        public List<double> Seen = new List<double>();
        public Pins inputs = new Pins { ["value"] = 0.0 };
        public Pins outputs = new Pins { ["value"] = 0.0 };

        public void Execute(double time)
        {
            Seen.Add(inputs.Get<double>("value"));
            outputs.Set("value", inputs.Get<double>("value") + 1);
        }
    }

    /// <summary>
    /// Counts Suspend calls so the sequence test can check that a graph whose items end is
    /// suspended exactly once.
    /// </summary>
    public class SuspendableNode : PassNode, ISuspendable
    {
        public int Suspensions;
        public void Suspend() => Suspensions++;
    }

    public class PlaybackTests : IDisposable
    {
        private class Retriever : ITypeRetriever
        {
            public void RefreshState() { }
            public Type RetrieveType(string fullTypeName) => null;
            /// <summary>
            /// Only the type name "Suspendable" yields a SuspendableNode; every other name,
            /// "PassNode" included, gives a PassNode, and RetrieveType returns null for all names.
            /// </summary>
            public object CreateObjectOfType(string fullTypeName) => fullTypeName == "Suspendable" ? new SuspendableNode() : new PassNode();
        }

        /// <summary>
        /// Two callback methods with distinct names on one class, so a test can tell which of two
        /// registrations survived.
        /// </summary>
        private class Callbacks
        {
            public readonly List<string> Calls = new List<string>();
            public void Call(IGraphExecutionContext context) => Calls.Add("first");
            public void CallAgain(IGraphExecutionContext context) => Calls.Add("second");
        }

        private readonly ListLog _log = new ListLog();
        private readonly TempFolder _folder = new TempFolder();
        private readonly DemoPlayer _player;
        private readonly CSharpGraphEvents _graphEvents = new CSharpGraphEvents();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, log and
        /// player.
        /// </summary>
        public PlaybackTests()
        {
            _player = InProcessPlayer.Create(_folder, _log);
        }

        public void Dispose()
        {
            _player.Dispose();
            _folder.Dispose();
        }

        /// <summary>
        /// Nodes are named "n0", "n1" and so on by index, all of one type; the frame steps keep the
        /// order given.
        /// </summary>
        private static GraphModel Graph(string name, string nodeType, int nodes, params FrameStepModel[] steps) => new GraphModel
        {
            Name = name,
            Nodes = Enumerable.Range(0, nodes).Select(i => new NodeModel { Name = "n" + i, Type = nodeType }).ToArray(),
            FrameSteps = steps,
        };

        /// <summary>
        /// Every step uses the pin "value", the only pin PassNode has.
        /// </summary>
        private static FrameStepModel Step(FrameStepType type, int node) => new FrameStepModel { Type = type, NodeIndex = node, PinName = "value" };

        private GraphRunner Runner(GraphModel graph) => new GraphRunner(graph, new Retriever(), _player.PlatformUserData, _graphEvents);

        private PassNode Node(GraphRunner runner, string name)
        {
            // Fails the test if the runner has no node of that name; the wrapper's Target is the
            // node object the Retriever created.
            Assert.True(runner.TryGetNodeWrapper(name, out var wrapper));
            return (PassNode)wrapper.Target;
        }

        [Fact]
        public void PatternRowsFollowTheBeatAndWrap()
        {
            var graph = Graph("g", "PassNode", 1, Step(FrameStepType.Execute, 0));
            graph.Patterns = new[]
            {
                new PatternModel
                {
                    // Four rows at two lines per beat; with 60 beats per minute set below, a beat
                    // lasts one second, so each row lasts half a second.
                    RowCount = 4,
                    LinesPerBeat = 2,
                    NodeBindings = new[]
                    {
                        new NodeBindingModel
                        {
                            NodeIndex = 0,
                            PropertyBindings = new[]
                            {
                                new PropertyBindingModel
                                {
                                    // Values are given as long, and the type name makes them
                                    // doubles on the pin; rows 1 and 3 have no entry.
                                    PropertyName = "value",
                                    PropertyTypeName = "System.Double",
                                    Entries = new[] { new CellEntryModel { RowIndex = 0, Value = 10L }, new CellEntryModel { RowIndex = 2, Value = 20L } },
                                },
                            },
                        },
                    },
                },
            };
            var runner = Runner(graph);
            _player.BeatsPerMinute = 60;

            // Times 0, 0.5, 1, 1.5 and 2 fall on rows 0, 1, 2, 3 and 4, which wraps to 0. Rows 1
            // and 3 show 10 and 20 because a row without an entry keeps the last value. The sixth
            // frame, at 2.5, passes -1 as its second argument and still sees 10.
            foreach (var time in new[] { 0, 0.5, 1, 1.5, 2 })
                runner.RunFrame(time, 0);
            runner.RunFrame(2.5, -1);

            Assert.Equal(new[] { 10.0, 10, 20, 20, 10, 10 }, Node(runner, "n0").Seen);
        }

        [Fact]
        public void CallbacksSetPinsBeforeTheStepsRunInOrder()
        {
            var runner = Runner(Graph("g", "PassNode", 2,
                Step(FrameStepType.Execute, 0), Step(FrameStepType.GetData, 0), Step(FrameStepType.SetData, 1), Step(FrameStepType.Execute, 1)));
            // The callback sets n0's input to time times 10, so at 0.5 n0 sees 5 before its
            // Execute step; GetData and SetData then carry n0's output 6 to n1.
            _graphEvents.RegisterCallbackFor("g", ExecutionPhase.AfterNodeAnimation, context => context.SetPinValue("n0", "value", context.Time * 10));

            runner.RunFrame(0.5, -1);

            Assert.Equal(new[] { 5.0 }, Node(runner, "n0").Seen);
            Assert.Equal(new[] { 6.0 }, Node(runner, "n1").Seen);
        }

        [Fact]
        public void ACallbackReplacesTheOneOfItsTargetsType()
        {
            var first = new Callbacks();
            var second = new Callbacks();
            // The callbacks here ignore the context, so it is built with null and 0.
            var context = new CSharpGraphExecutionContext(null, 0);
            _graphEvents.RegisterCallbackFor("g", ExecutionPhase.AfterNodeAnimation, first.Call);
            // This second registration for the same graph and phase has a target of the same type,
            // Callbacks, and replaces the first, so only "second" is recorded.
            _graphEvents.RegisterCallbackFor("g", ExecutionPhase.AfterNodeAnimation, second.CallAgain);

            _graphEvents.RunCallbacksFor("g", ExecutionPhase.AfterNodeAnimation, context);
            // Nothing is registered under "other", so this call adds no entry.
            _graphEvents.RunCallbacksFor("other", ExecutionPhase.AfterNodeAnimation, context);

            Assert.Empty(first.Calls);
            Assert.Equal(new[] { "second" }, second.Calls);
        }

        [Fact]
        public void ItemsRunFromTheirStartUntilBeforeTheirEndAndEndingGraphsSuspendOnce()
        {
            // Runner 0, "short", holds one SuspendableNode; runner 1, "long", holds one PassNode.
            var runners = new[] { Runner(Graph("short", "Suspendable", 1, Step(FrameStepType.Execute, 0))), Runner(Graph("long", "PassNode", 1, Step(FrameStepType.Execute, 0))) };
            var events = new LifeCycleEvents(_log);
            // HoboHooks, built by ObjectActivator with the player's resource loaders, becomes a
            // lifecycle hook for the sequence.
            events.AddHook(new ObjectActivator(_log, _log, _player.ResourceLoaders).Instantiate(typeof(HoboHooks)));
            // Track one and the first item of track two both play graph 0 from 1 for a length of
            // 1; the second item plays graph 1 from 0 for a length of 3.
            var sequence = new SequenceRunner(new SequenceModel
            {
                BeatsPerMinute = 90,
                Tracks = new[]
                {
                    new TrackModel { Items = new[] { new TrackItemModel { StartTime = 1, Length = 1, GraphIndex = 0, PatternIndex = -1 } } },
                    new TrackModel { Items = new[] { new TrackItemModel { StartTime = 1, Length = 1, GraphIndex = 0, PatternIndex = -1 },
                                                     new TrackItemModel { StartTime = 0, Length = 3, GraphIndex = 1, PatternIndex = -1 } } },
                },
            }, runners, events);
            // Runs before any frame; the test later checks that the sequence's 90 beats per minute
            // reached the player.
            sequence.Initialize();

            // At 0.5 only "long" is active. At 1 both items of "short" are active, so its node
            // runs twice. At 2 those items have reached their end and no longer run, while "long"
            // runs in all three frames. Though two items of "short" end, its node is suspended
            // only once.
            foreach (var time in new[] { 0.5, 1, 2 })
                sequence.RunFrame(time);

            Assert.Equal(90, _player.BeatsPerMinute);
            Assert.Equal(2, Node(runners[0], "n0").Seen.Count);
            Assert.Equal(3, Node(runners[1], "n0").Seen.Count);
            Assert.Equal(1, ((SuspendableNode)Node(runners[0], "n0")).Suspensions);
            // The log line names the graph, the count and the node names.
            Assert.Contains("Suspending 1 nodes in short: n0", _log.Text);
        }
    }
}
