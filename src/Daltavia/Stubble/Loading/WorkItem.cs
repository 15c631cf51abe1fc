/*
 * Defers a task factory until ProcessTaskAsync starts it, then mirrors the outcome into Task.
 * Failures are rethrown so both the runner and awaiters of Task see them. Call it once, since the
 * completion source completes only once.
 */
using System;
using System.Threading.Tasks;

namespace Syvidor.Daltavia.Stubble.Loading
{
    internal class WorkItem
    {
        private readonly Func<Task> _taskFactory;
        private readonly TaskCompletionSource<bool> _tcs;

        public Task Task => _tcs.Task;

        public WorkItem(Func<Task> taskFactory)
        {
            _taskFactory = taskFactory;
            _tcs = new TaskCompletionSource<bool>();
        }

        public async Task ProcessTaskAsync()
        {
            try
            {
                await _taskFactory();
                _tcs.SetResult(true);
            }
            catch (Exception e)
            {
                _tcs.SetException(e);
                throw;
            }
        }
    }
}
