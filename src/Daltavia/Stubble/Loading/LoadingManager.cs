/*
 * Coordinates a loading run. Loading tasks are collected, then StartAsync passes them all to the
 * processing manager along with a shared LoadingContext. The IO manager serves file reads through
 * a background loop tied to a cancellation token. When processing ends, StopLoading clears the IO
 * cache and writes a trace file if one was requested. Progress merges IO and processing counters
 * with optional expected counts. _resLockObj serialises StopLoading and Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.Runtime;
using Util = Syvidor.Daltavia.Stubble.Runtime.Util;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Loading
{
    [ComVisible(false)]
    public class LoadingManager : IDisposable
    {
        private readonly ILog _log;
        private readonly List<Func<LoadingContext, Task>> _loadingTasks = new List<Func<LoadingContext, Task>>();
        private readonly object _resLockObj = new object();

        private string _tracingJsonPath;
        private bool _processAddedTasksImmediately;
        private int _numResources;
        private int _numResourceFiles;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private IoManager _ioMan;
        private readonly EventTracer _tracer;
        private readonly ProcessingManager _procMan;
        private readonly LoadingContext _loadingContext;

        /// <summary>
        /// Setting this to true also drops any pending trace path, so later immediate starts do not
        /// write a trace file when they stop.
        /// </summary>
        public bool ProcessAddedTasksImmediately
        {
            get => _processAddedTasksImmediately;
            set
            {
                _processAddedTasksImmediately = value;
                if (value)
                {
                    _tracingJsonPath = null;
                }
            }
        }

        /// <summary>
        /// Sums IO requests and processing tasks, since both feed into progress.
        /// </summary>
        private int TotalTasks => _ioMan.TotalRequests + _procMan.TotalTasks;
        private int FinishedTasks => _ioMan.FinishedRequests + _procMan.FinishedTasks;

        public double Progress
        {
            get
            {
                if (TotalTasks == 0) return 0;

                // Example: with expected counts 10 resources and 5 files, 8 tasks in total and 6
                // finished, this gives 100*6/max(15,8) = 40.
                double res = 100.0 * FinishedTasks / Math.Max(_numResources + _numResourceFiles, TotalTasks);
                // Once the finished processing tasks equal the expected resource count, progress
                // reads 100 regardless of outstanding file requests. Without an expected count the
                // work itself decides.
                if (_numResources > 0 && _procMan.FinishedTasks == _numResources) res = 100.0;
                // Clamps to 100 in case finished work ever exceeds the divisor.
                return Math.Min(res, 100.0);
            }
        }

        /// <summary>
        /// Compares exactly to 100.0, which holds after the clamp or the override above.
        /// </summary>
        public bool IsFinished => Progress == 100.0;

        /// <summary>
        ///     <paramref name="fileSystem"/> and <paramref name="log"/> must be thread-safe.
        /// </summary>
        public LoadingManager(IFileSystem fileSystem, ILog log, Func<Action, Task> runActionPreFrameAsync)
        {
            _log = log;
            _tracer = new EventTracer();
            _ioMan = new IoManager(fileSystem, _tracer, log);
            _procMan = new ProcessingManager(log);

            _loadingContext = new LoadingContext(_ioMan, _procMan, _tracer, runActionPreFrameAsync);
        }

        /// <summary>
        /// Any queued tasks are run together with the given ones. With nothing to run, it returns
        /// at once without starting the tracer or the IO loop. The returned task completes after
        /// StopLoading, whether processing succeeded or faulted.
        /// </summary>
        public Task StartAsync(IEnumerable<Func<LoadingContext, Task>> tasks = null)
        {
            var loadingTasks = AddAndFlushTasks(tasks);
            if (!loadingTasks.Any())
            {
                return Task.CompletedTask;
            }

            _tracer.Start();

            // The IO loop is started only once, so later StartAsync calls reuse it.
            if (!_ioMan.IsRunning)
            {
                _ioMan.Run(_cts.Token);
            }

            return _procMan.ProcessAsync(loadingTasks, _loadingContext)
                .ContinueWith(_ => StopLoading());
        }

        /// <summary>
        /// In immediate mode each task starts its own run without being awaited, and that run also
        /// picks up anything still queued. Otherwise the task waits in the list for the next
        /// StartAsync.
        /// </summary>
        public void AddLoadingTask(Func<LoadingContext, Task> loadingTask)
        {
            if (ProcessAddedTasksImmediately)
            {
                StartAsync(new[] { loadingTask });
            }
            else
            {
                _loadingTasks.Add(loadingTask);
            }
        }

        public void EnableLoadingTracingTo(string jsonPath)
        {
            _log.Message($"Emitting trace data to {Path.GetFullPath(jsonPath)}.");
            _tracingJsonPath = jsonPath;
        }

        /// <summary>
        /// Expected counts keep Progress from jumping ahead while the real task and request totals
        /// are still growing; see Progress.
        /// </summary>
        public void SetExpectedWorkNumbers(int numResources, int numResourceFiles)
        {
            _numResources = numResources;
            _numResourceFiles = numResourceFiles;
        }

        /// <summary>
        /// C# locks are reentrant, so the nested lock taken by StopLoading on the same thread does
        /// not block.
        /// </summary>
        public void Dispose()
        {
            lock (_resLockObj)
            {
                StopLoading();
                Util.SafeDispose(ref _cts);
                Util.SafeDispose(ref _ioMan);
            }
        }

        /// <summary>
        /// Takes a snapshot and empties the list, so each queued task is passed to at most one run.
        /// </summary>
        private Func<LoadingContext, Task>[] AddAndFlushTasks(IEnumerable<Func<LoadingContext, Task>> tasks)
        {
            _loadingTasks.AddRange(tasks ?? Array.Empty<Func<LoadingContext, Task>>());
            var asArr = _loadingTasks.ToArray();
            _loadingTasks.Clear();
            return asArr;
        }

        private void StopLoading()
        {
            lock (_resLockObj)
            {
                // Null-conditional so that StopLoading still works when _ioMan is null.
                _ioMan?.ClearCache();

                if (!string.IsNullOrEmpty(_tracingJsonPath))
                {
                    _tracer.StopAndSaveTo(_tracingJsonPath);
                    _tracingJsonPath = null;
                }
            }
        }
    }
}
