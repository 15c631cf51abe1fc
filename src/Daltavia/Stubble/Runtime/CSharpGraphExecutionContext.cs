/*
 * Gives graph callbacks the current time and a way to set a node's input pin value; each value is
 * passed straight to the GraphRunner the context was created with.
 */
using Syvidor.Daltavia.Stubble.Playback;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	internal class CSharpGraphExecutionContext : IGraphExecutionContext
	{
		private readonly GraphRunner _graphRunner;

		public double Time { get; }

		public CSharpGraphExecutionContext(GraphRunner graphRunner, double time)
		{
			_graphRunner = graphRunner;
			Time = time;
		}

		public void SetPinValue(string nodeName, string pinName, object value) =>
			_graphRunner.SetInputValue(nodeName, pinName, value);
	}
}
