/*
 * Tasks given to the scheduler wait in one linked list guarded by its own lock. Queueing a task
 * starts a thread-pool worker only while fewer than the limit are running. Each worker takes tasks
 * from the front until it finds the list empty, then gives up its slot and exits. The running
 * count changes only under that lock, so it never exceeds the limit, and a per-thread flag lets
 * inlining happen only on threads that already hold a slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Syvidor.Demo.HoboLib.Threads
{
    /// <summary>
    /// Runs queued tasks on thread-pool threads, at most a fixed number at once, in queue order.
    /// </summary>
    public class LimitedScheduler : TaskScheduler
    {
        /// <summary>
        /// Each thread has its own copy, which is true only while that thread is inside RunWorker.
        /// </summary>
        [ThreadStatic]
        static bool _isWorker;

        readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        readonly int _maxConcurrency;
        int _runningWorkers;

        public LimitedScheduler(int maxConcurrency)
        {
            // With a value of 0 or less, QueueTask never starts a worker.
            _maxConcurrency = maxConcurrency;
        }

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_runningWorkers < _maxConcurrency)
                {
                    ++_runningWorkers;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => RunWorker(), null);
                }
            }
        }

        void RunWorker()
        {
            _isWorker = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (_tasks)
                    {
                        if (_tasks.Count == 0)
                        {
                            // The slot is given up under the same lock as the empty check, so a
                            // task queued just after sees the lower count and starts a new worker
                            // rather than waiting with none.
                            --_runningWorkers;
                            return;
                        }
                        task = _tasks.First.Value;
                        _tasks.RemoveFirst();
                    }
                    TryExecuteTask(task);
                }
            }
            finally
            {
                _isWorker = false;
            }
        }

        /// <summary>
        /// Only a worker of this scheduler runs a task inline (a task waiting on another), so the
        /// limit holds.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_isWorker)
                return false;
            // Taking the queued copy out first keeps a worker from running it too; false here
            // means a worker already took it.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks)
                return _tasks.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
                return _tasks.ToArray();
        }
    }
}
