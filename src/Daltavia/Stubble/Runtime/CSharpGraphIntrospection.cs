/*
 * Describes the nodes of a GraphModel by pairing each node with the runner's node wrapper of the
 * same name. It lists the node's input and output pins with their name, data type and current
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Playback;
using Syvidor.Daltavia.Stubble.Playback.Models;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	internal class CSharpGraphIntrospection : IGraphIntrospection
	{
		public string GraphName => _graph.Name;
		/// <summary>
		/// Must be set before GetCSharpNodes is called, because every node lookup goes through it.
		/// </summary>
		internal GraphRunner Runner { get; set; }

		public CSharpGraphIntrospection(GraphModel graph) => _graph = graph;

		private readonly GraphModel _graph;

		/// <summary>
		/// The list is built at once, so a single node without a wrapper makes the whole call fail.
		/// </summary>
		public IReadOnlyList<CSharpNodeDescription> GetCSharpNodes() => _graph.Nodes
			.Select(CreateNodeDescriptionFrom)
			.ToList();

		private CSharpNodeDescription CreateNodeDescriptionFrom(NodeModel node)
		{
			if ( Runner.TryGetNodeWrapper(node.Name, out var csNodeWrapper) )
			{
				var inputPins = CreatePinDescriptionsFrom(csNodeWrapper.inputs);
				var outputPins = CreatePinDescriptionsFrom(csNodeWrapper.outputs);
				return new CSharpNodeDescription(csNodeWrapper, node.Name, inputPins, outputPins);
			}

			// Thrown when the runner has no wrapper registered under this node's name.
			throw new System.ArgumentException($"The graph '{GraphName}' does not contain node {node.Name} of type {node.Type}.");
		}

		private static List<PinDescription> CreatePinDescriptionsFrom(Pins pins) =>
			(pins ?? new Pins()).Select(CreatePinDescFrom).ToList();

		private static PinDescription CreatePinDescFrom(KeyValuePair<string, Pin> kvp) => CreatePinDescFrom(kvp.Value, kvp.Key);
		private static PinDescription CreatePinDescFrom(Pin pin, string name) => new PinDescription(name, pin.DataType, pin.Value);
	}
}
