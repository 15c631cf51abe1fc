/*
 * Runs a function synchronously and stores either its result or the exception it threw in the
 * completion source. Callers therefore get back a task that has already completed or already
 * faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Syvidor.Daltavia.Stubble.Synchronization
{
	[ComVisible(false)]
	public static class TaskExtensions
	{
		public static Task GetTaskFor<TResult>(this TaskCompletionSource<TResult> tcs, Func<TResult> func)
		{
			try
			{
				tcs.SetResult(func());
			}
			catch ( Exception exc )
			{
				tcs.SetException(exc);
			}

			return tcs.Task;
		}
	}
}
