using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Syvidor.Demo.HoboLib.Threads
{
    public class ThreadedTaskRunner : ITaskRunner
    {
        private readonly TaskFactory _taskfactory;
        private readonly ConcurrentBag<Task> _tasks = new ConcurrentBag<Task>();

        public ThreadedTaskRunner()
        {
            // The scheduler is sized by the processor count, with a minimum of 1.
            LimitedScheduler tasksched = new LimitedScheduler(System.Math.Max(1, Environment.ProcessorCount));
            _taskfactory = new TaskFactory(tasksched);
        }

        public void StartNew(Action action)
        {
            Task temp = _taskfactory.StartNew(action);
            _tasks.Add(temp);
        }

        /// <summary>
        /// Waits on a snapshot of the started tasks, then empties the bag so later waits start from
        /// none.
        /// </summary>
        public void WaitForAll()
        {
            Task.WaitAll(_tasks.ToArray());
            while (_tasks.TryTake(out Task _)) ;
        }
    }
}
