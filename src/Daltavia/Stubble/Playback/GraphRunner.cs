/*
 * Turns a graph model into live node wrappers and replays it each frame. The constructor creates
 * one wrapper per model node in the same order, so every NodeIndex in static values, patterns and
 * frame steps indexes _nodes. It then applies the static inputs and initializes every node.
 * RunFrame is called per frame with the demo time, and Shutdown once at the end.
 */
using System;
using System.Linq;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Playback.Models;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.Playback
{
    /// <summary>
    /// Runs one graph of C# nodes: each frame applies the pattern, runs the post-animation
    /// callbacks, then the frame steps in order.
    /// </summary>
    internal class GraphRunner
    {
        private static DemoPlayer Player => DemoPlayer.Instance;

        private readonly GraphModel _model;
        private readonly CSharpNodeWrapper[] _nodes;
        private readonly CSharpGraphEvents _graphEvents;
        /// <summary>
        /// Carries one output from a GetData step to the SetData steps after it; it persists across
        /// frames until the next GetData.
        /// </summary>
        private object _lastData;

        public string GraphName => _model.Name;

        public GraphRunner(GraphModel model, ITypeRetriever typeRetriever, PlatformUserData platform, CSharpGraphEvents graphEvents)
        {
            _model = model;
            _graphEvents = graphEvents;
            _nodes = model.Nodes.Select(node => new CSharpNodeWrapper(
                    typeRetriever.CreateObjectOfType(node.Type)
                        ?? throw new ArgumentException($"The graph '{model.Name}' has node {node.Name} of unknown type {node.Type}."),
                    platform))
                .ToArray();

            // Static inputs are set before any node's initialize runs, so Initialize already sees
            // them.
            foreach (var value in model.StaticNodeValues ?? new NodeValue[0])
                _nodes[value.NodeIndex].set_input(value.Name, value.Value);
            foreach (var node in _nodes)
                node.initialize();
        }

        public void RunFrame(double time, int patternIndex)
        {
            // A negative or too large index skips pattern animation for this frame, as does a
            // graph without patterns.
            if (patternIndex >= 0 && patternIndex < (_model.Patterns?.Length ?? 0))
                ApplyPattern(_model.Patterns[patternIndex], time);

            _graphEvents.RunPostAnimationCallbacksFor(this, time);

            foreach (var step in _model.FrameSteps ?? new FrameStepModel[0])
            {
                var node = _nodes[step.NodeIndex];
                switch (step.Type)
                {
                    case FrameStepType.Execute:
                        node.execute(time);
                        break;
                    case FrameStepType.GetData:
                        _lastData = node.get_output(step.PinName);
                        break;
                    case FrameStepType.SetData:
                        node.set_input(step.PinName, _lastData);
                        break;
                }
            }
        }

        public void SetInputValue(string nodeName, string pinName, object value)
        {
            if (TryGetNodeWrapper(nodeName, out var node))
                node.set_input(pinName, value);
        }

        public bool TryGetNodeWrapper(string nodeName, out CSharpNodeWrapper node)
        {
            // Names are matched exactly; with duplicate names the first node wins, and an unknown
            // name makes SetInputValue do nothing.
            var index = Array.FindIndex(_model.Nodes, n => n.Name == nodeName);
            node = index >= 0 ? _nodes[index] : null;
            return node != null;
        }

        public IGraphIntrospection CreateIntrospection() => new CSharpGraphIntrospection(_model) { Runner = this };

        public void Shutdown()
        {
            foreach (var node in _nodes)
                node.shutdown();
        }

        /// <summary>
        /// Each bound input takes the entry of the greatest row not above the current one; the
        /// rows wrap around.
        /// </summary>
        private void ApplyPattern(PatternModel pattern, double time)
        {
            var row = (int)(time * Player.BeatsPerMinute / 60 * pattern.LinesPerBeat) % pattern.RowCount;
            foreach (var nodeBinding in pattern.NodeBindings)
            {
                foreach (var binding in nodeBinding.PropertyBindings)
                {
                    // With no entry at or before the row, the input keeps whatever value it last
                    // had.
                    var entry = binding.Entries.Where(e => e.RowIndex <= row).OrderBy(e => e.RowIndex).LastOrDefault();
                    if (entry != null)
                        _nodes[nodeBinding.NodeIndex].set_input(binding.PropertyName, Convert.ChangeType(entry.Value, binding.PropertyType));
                }
            }
        }
    }
}
