using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
            _tasks.Add(_taskfactory.StartNew(action));
        }

        /// <summary>
        /// Takes the started tasks out of the bag and waits on them, again while the running ones
        /// started more, so later waits start from none and a fault is thrown once.
        /// </summary>
        public void WaitForAll()
        {
            do
            {
                var tasks = new List<Task>();
                while (_tasks.TryTake(out Task task)) tasks.Add(task);
                Task.WaitAll(tasks.ToArray());
            } while (!_tasks.IsEmpty);
        }
    }
}
