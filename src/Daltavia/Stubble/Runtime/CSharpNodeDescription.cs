/*
 * Read-only snapshot of one graph node: its instance name, the wrapped node object and that
 * object's type, and the pin lists given at construction. The debugger shows it as the name with
 * its pin counts, for example "blur (2 inputs, 1 outputs)".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	[DebuggerDisplay("{DisplayString}")]
	[ComVisible(false)]
	public class CSharpNodeDescription
	{
		public string InstanceName { get; }

		/// <summary>
		/// Read from the wrapper's Target on every access, so it reflects whatever object the
		/// wrapper holds at that time.
		/// </summary>
		public object NodeValue => _node.Target;
		public Type NodeType => _node.Target.GetType();

		public IReadOnlyList<PinDescription> InputPins { get; }
		public IReadOnlyList<PinDescription> OutputPins { get; }

		#region Constructor

		public CSharpNodeDescription(CSharpNodeWrapper node, string instanceName, List<PinDescription> inputPins, List<PinDescription> outputPins)
		{
			_node = node;
			InstanceName = instanceName;
			InputPins = inputPins;
			OutputPins = outputPins;
		}
		#endregion Constructor

		private string DisplayString => $"{InstanceName} ({InputPins.Count} inputs, {OutputPins.Count} outputs)";

		#region Private Fields
		private readonly CSharpNodeWrapper _node;
		#endregion Private Fields
	}
}
