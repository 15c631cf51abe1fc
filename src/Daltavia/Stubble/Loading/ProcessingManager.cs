/*
 * Runs a batch of loading tasks on a scheduler that caps concurrency at twice the processor count.
 * Task factories wait in a shared bag until they are started. While a batch is running,
 * _startAddedWork points at the launcher, so work added from inside a task starts right away. The
 * batch completes only when no started task remains and none was added in the meantime. Counters
 * are read by LoadingManager to compute progress.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Syvidor.Daltavia.Stubble.Loading
{
    internal class ProcessingManager
    {
        private int _totalTasks;
        private int _finishedTasks;
        private readonly ILog _log;

        public int TotalTasks => _totalTasks;
        public int FinishedTasks => _finishedTasks;

        public ProcessingManager(ILog log)
        {
            _log = log;
        }

        public Task ProcessAsync(IEnumerable<Func<LoadingContext, Task>> tasks, LoadingContext context)
        {
            var newTasks = tasks.ToList();
            newTasks.ForEach(_tasks.Add);

            // Starts the counters for a new batch. The total covers everything in the bag,
            // including factories left there earlier.
            _totalTasks = _tasks.Count;
            _finishedTasks = 0;

            if (_tasks.Any())
            {
                return ProcessTasksAsync(context);
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        public Task AddWork(Func<Task> task)
        {
            var workItem = new WorkItem(task);
            Interlocked.Increment(ref _totalTasks);
            // The factory ignores the context and only runs the work item. WorkItem.Task is what
            // the caller awaits.
            _tasks.Add(_ => workItem.ProcessTaskAsync());
            // Work added by a running task starts at once, since that task may be waiting for it.
            _startAddedWork?.Invoke();
            return workItem.Task;
        }

        /// <summary>
        /// Unordered store of factories not yet started; the bag gives no start-order guarantee.
        /// </summary>
        private readonly ConcurrentBag<Func<LoadingContext, Task>> _tasks =
            new ConcurrentBag<Func<LoadingContext, Task>>();

        private Action _startAddedWork;

        private async Task ProcessTasksAsync(LoadingContext context)
        {
            var scheduler =
                new ConcurrentExclusiveSchedulerPair(TaskScheduler.Default, Environment.ProcessorCount * 2).ConcurrentScheduler;
            var tasks = new ConcurrentQueue<Task>();
            Action startQueued = () =>
            {
                while (_tasks.TryTake(out var tf))
                    tasks.Enqueue(Task.Factory.StartNew(async () =>
                    {
                        await tf.Invoke(context);
                        Interlocked.Increment(ref _finishedTasks);
                    }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, scheduler).Unwrap());
            };
            _startAddedWork = startQueued;
            startQueued();
            // A task adds its work before it ends, so once all started tasks have ended and none
            // were added meanwhile, the run is complete.
            for (var count = 0; count != tasks.Count;)
            {
                count = tasks.Count;
                // The empty continuation swallows faults here so the loop keeps scanning. Example:
                // 3 tasks start and one adds a 4th, so the next pass sees count 4 and waits again.
                await Task.WhenAll(tasks.Take(count)).ContinueWith(_ => { });
            }
            // Detaches the launcher only if it is still this run's, leaving a newer run's launcher
            // in place.
            Interlocked.CompareExchange(ref _startAddedWork, null, startQueued);
            // Awaits all tasks again without swallowing faults, so any task exception surfaces to
            // the caller.
            await Task.WhenAll(tasks);
        }
    }
}
