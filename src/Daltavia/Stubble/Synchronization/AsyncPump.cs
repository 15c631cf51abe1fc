using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Syvidor.Daltavia.Stubble.Synchronization
{
	/// <summary>Provides a SynchronizationContext that's single-threaded.</summary>
	[ComVisible(false)]
	public static class AsyncPump
	{
		/// <summary>Runs the specified asynchronous method.</summary>
		/// <param name="asyncMethod">The asynchronous method to execute.</param>
		public static void Run(Action asyncMethod)
		{
			if (asyncMethod == null) throw new ArgumentNullException(nameof(asyncMethod));

			// Save the old context, install the new one
			var oldCtx = SynchronizationContext.Current;

			// The finally block restores the caller's context, even when the method throws.
			try
			{
				// Counts async operations so the pump ends when the last async void operation
				// completes.
				var syncCtx = new SingleThreadSynchronizationContext(true);
				SynchronizationContext.SetSynchronizationContext(syncCtx);

				// Invoke the function and alert the context to when it completes
				syncCtx.OperationStarted();
				asyncMethod();
				syncCtx.OperationCompleted();

				syncCtx.RunOnCurrentThread();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(oldCtx);
			}
		}

		/// <summary>Runs the specified asynchronous method.</summary>
		/// <param name="asyncMethod">The asynchronous method to execute.</param>
		public static void Run(Func<Task> asyncMethod)
		{
			if (asyncMethod == null) throw new ArgumentNullException(nameof(asyncMethod));

			// Save the old context, install the new one
			var oldCtx = SynchronizationContext.Current;

			try
			{
				// Here completion comes from the task, not from counting operations.
				var syncCtx = new SingleThreadSynchronizationContext(trackOperations: false);
				SynchronizationContext.SetSynchronizationContext(syncCtx);

				// Invoke the function and alert the context to when it completes
				var t = asyncMethod();
				// Without a task nothing would complete the queue, and the pump below would block
				// forever.
				if (t == null) throw new InvalidOperationException("No task provided.");
				// Completes the queue from the default scheduler once the task ends; this makes
				// RunOnCurrentThread return.
				t.ContinueWith(task => syncCtx.Complete(), TaskScheduler.Default);

				syncCtx.RunOnCurrentThread();
				// Rethrows the task's exception itself rather than an AggregateException.
				t.GetAwaiter().GetResult();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(oldCtx);
			}
		}

		/// <summary>Runs the specified asynchronous method.</summary>
		/// <param name="asyncMethod">The asynchronous method to execute.</param>
		public static T Run<T>(Func<Task<T>> asyncMethod)
		{
			if (asyncMethod == null) throw new ArgumentNullException(nameof(asyncMethod));

			// Save the old context, install the new one
			var oldCtx = SynchronizationContext.Current;

			try
			{
				var syncCtx = new SingleThreadSynchronizationContext(trackOperations: false);
				SynchronizationContext.SetSynchronizationContext(syncCtx);

				// Invoke the function and alert the context to when it completes
				var t = asyncMethod();
				if (t == null) throw new InvalidOperationException("No task provided.");
				t.ContinueWith(task => syncCtx.Complete(), TaskScheduler.Default);

				syncCtx.RunOnCurrentThread();
				return t.GetAwaiter().GetResult();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(oldCtx);
			}
		}

		/// <summary>Provides a SynchronizationContext that's single-threaded.</summary>
		private sealed class SingleThreadSynchronizationContext : SynchronizationContext
		{
			/// <summary>The queue of work items.</summary>
			private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> m_queue =
				new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

			/// <summary>The processing thread.</summary>
			private readonly Thread m_thread = Thread.CurrentThread;

			/// <summary>The number of outstanding operations.</summary>
			private int m_operationCount = 0;

			/// <summary>Whether to track operations m_operationCount.</summary>
			private readonly bool m_trackOperations;

			/// <summary>Initializes the context.</summary>
			/// <param name="trackOperations">Whether to track operation count.</param>
			internal SingleThreadSynchronizationContext(bool trackOperations) => m_trackOperations = trackOperations;

			/// <summary>Dispatches an asynchronous message to the synchronization context.</summary>
			/// <param name="d">The System.Threading.SendOrPostCallback delegate to call.</param>
			/// <param name="state">The object passed to the delegate.</param>
			public override void Post(SendOrPostCallback d, object state)
			{
				// Work may be posted from any thread. Posting after the queue is completed makes
				// BlockingCollection throw.
				if (d == null) throw new ArgumentNullException(nameof(d));
				m_queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}

			/// <summary>Not supported.</summary>
			public override void Send(SendOrPostCallback d, object state) =>
				throw new NotSupportedException("Synchronously sending is not supported.");

			/// <summary>Runs a loop to process all queued work items.</summary>
			public void RunOnCurrentThread()
			{
				// Blocks until the queue is completed and drained; items run in posting order.
				foreach (var workItem in m_queue.GetConsumingEnumerable())
					workItem.Key(workItem.Value);
			}

			/// <summary>Notifies the context that no more work will arrive.</summary>
			public void Complete() => m_queue.CompleteAdding();

			/// <summary>Invoked when an async operation is started.</summary>
			public override void OperationStarted()
			{
				if ( m_trackOperations )
					Interlocked.Increment(ref m_operationCount);
			}

			/// <summary>Invoked when an async operation is completed.</summary>
			public override void OperationCompleted()
			{
				// Reaching zero ends the pump loop.
				if ( m_trackOperations &&
					Interlocked.Decrement(ref m_operationCount) == 0 )
					Complete();
			}
		}
	}
}
