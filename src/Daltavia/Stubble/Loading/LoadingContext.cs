/*
 * The object handed to each loading task, giving it access to the shared IO manager, processing
 * manager and event tracer plus a delegate for render-thread work. Tasks read data and sizes
 * through the IO manager and record timing through the tracer. They queue further work on the
 * processing manager, which counts that work in its totals. All state belongs to the
 * LoadingManager that builds it, so the progress counters here reflect that manager's current run.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Loading
{
    [ComVisible(false)]
    public class LoadingContext
    {
        private readonly IoManager _ioMan;
        private readonly ProcessingManager _procMan;
        private readonly EventTracer _tracer;
        /// <summary>
        /// Supplied by the creator and expected to run the action on the render thread, completing
        /// the returned task afterwards.
        /// </summary>
        private readonly Func<Action, Task> _runOnRenderThreadAsync;

        public int NumFilesLoaded => _ioMan.FinishedRequests;
        public int NumFilesToLoad => _ioMan.TotalRequests;
        public int NumTasksProcessed => _procMan.FinishedTasks;
        public int NumFinishedTasks => _procMan.FinishedTasks;

        internal LoadingContext(IoManager ioMan, ProcessingManager procMan, EventTracer tracer, Func<Action, Task> runOnRenderThreadAsync)
        {
            _ioMan = ioMan;
            _procMan = procMan;
            _tracer = tracer;
            _runOnRenderThreadAsync = runOnRenderThreadAsync;
        }

        /// <summary>
        ///     Gets an immutable data stream to the data at given path.
        /// </summary>
        public Task<Stream> GetDataAsync(string path)
        {
            return _ioMan.GetDataStreamAsync(path);
        }

        /// <summary>
        ///     Gets the size in bytes of the data at given path.
        /// </summary>
        public long GetDataSize(string path)
        {
            return _ioMan.GetDataSize(path);
        }

        public ITracingScope TraceDuration(string name, string category = null)
        {
            return _tracer.TraceDuration(name, category);
        }

        public void AddDurationBegin(string name, string category = null)
        {
            _tracer.AddDurationBegin(name, category);
        }

        public void AddDurationEnd(string name, string category = null)
        {
            _tracer.AddDurationEnd(name, category);
        }

        /// <summary>
        ///     Executes the action on the main thread.
        /// </summary>
        public Task RunOnRenderThreadAsync(Action action)
        {
            return _runOnRenderThreadAsync.Invoke(action);
        }

        /// <summary>
        /// Adds asynchronous work to the running processing batch; the returned task completes when
        /// that work does.
        /// </summary>
        public Task AddWork(Func<Task> taskFactory)
        {
            return _procMan.AddWork(taskFactory);
        }

        /// <summary>
        /// Wraps a synchronous action as a task-returning factory so it is queued and counted the
        /// same way as asynchronous work.
        /// </summary>
        public Task AddWork(Action action)
        {
            return _procMan.AddWork(() =>
            {
                action.Invoke();
                return Task.CompletedTask;
            });
        }
    }
}
