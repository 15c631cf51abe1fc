/*
 * Runs an action while holding one slot of a semaphore and releases the slot in a finally block,
 * so it is released even if the action throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Syvidor.Daltavia.Stubble.Synchronization
{
	[ComVisible(false)]
	public static class ThreadingExtensions
	{
		public static void Enter(this SemaphoreSlim semaphore, Action action)
		{
			try
			{
				semaphore.Wait();
				action();
			}
			finally
			{
				semaphore.Release();
			}
		}
	}

}
