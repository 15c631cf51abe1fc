/*
 * Runs the callbacks registered for a runner's graph in the after-node-animation phase, giving
 * them a context tied to that runner and the given time.
 */
using Syvidor.Daltavia.Stubble.Playback;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	internal class CSharpGraphEvents : GraphEventsBase
	{
		public void RunPostAnimationCallbacksFor(GraphRunner runner, double time)
		{
			var execCtxt = new CSharpGraphExecutionContext(runner, time);
			RunCallbacksFor(
				runner.GraphName,
				ExecutionPhase.AfterNodeAnimation,
				execCtxt);
		}
	}
}
