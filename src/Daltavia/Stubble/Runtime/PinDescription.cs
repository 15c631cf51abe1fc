/*
 * Immutable name, data type and value of one node pin, as captured when the description was built;
 * the debugger shows it as the name followed by the type.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	[DebuggerDisplay("{DisplayString}")]
	[ComVisible(false)]
	public class PinDescription
	{
		public string Name { get; }
		public Type DataType { get; }
		public object Value { get; }

		#region Constructor

		public PinDescription(string name, Type dataType, object value)
		{
			Name = name;
			DataType = dataType;
			Value = value;
		}
		#endregion Constructor
		
		private string DisplayString => $"{Name} ({DataType})";
	}
}
