/*
 * Holds plain actions and task-returning functions in two thread-safe queues and drains them on
 * demand through a processor supplied by the caller. ApplyToAllActions always empties the plain
 * queue first and the async queue second, so order is kept only within each queue. Each async
 * function reaches the processor wrapped in a plain action that runs it through AsyncPump.Run, so
 * the processor only ever sees Action values. Clear drains both queues with a processor that does
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.Synchronization;

namespace Syvidor.Daltavia.Stubble
{
    internal class ActionQueue
    {
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();
        private readonly ConcurrentQueue<Func<Task>> _asyncActions = new ConcurrentQueue<Func<Task>>();

        public void Enqueue(Action action)
        {
            // Null is dropped silently, so the drain loops never hand null to a processor.
            if (action != null)
                _actions.Enqueue(action);
        }

        public void Enqueue(Func<Task> asyncAction)
        {
            if (asyncAction != null)
                _asyncActions.Enqueue(asyncAction);
        }

        public void Clear()
        {
            ApplyToAllActions(action => {});
        }

        public void ApplyToAllActions(Action<Action> processor)
        {
            ProcessActions(processor);
            ProcessAsyncFuncsWithContinuationsOnTheSameThread(processor);
        }

        private void ProcessActions(Action<Action> processor)
        {
            Action action;
            // The loop runs until the queue is empty, so anything the processor enqueues while
            // draining is also processed in the same call.
            while (_actions.TryDequeue(out action))
            {
                processor(action);
            }
        }

        private void ProcessAsyncFuncsWithContinuationsOnTheSameThread(Action<Action> processor)
        {
            Func<Task> func;
            while (_asyncActions.TryDequeue(out func))
            {
                // Creates a new local variable so the processor doesn't just capture the last value
                var localFunc = func;
                // The wrapper is only handed over here and AsyncPump.Run executes when the
                // processor invokes it; under Clear's no-op processor the function is never
                // started.
                processor(() => AsyncPump.Run(localFunc));
            }
        }
    }
}
