/*
 * Loads file bytes on one background loop and hands them out as cached tasks. A caller asking for
 * a path gets the cached task if one exists. Otherwise it registers a new pending task, queues a
 * load action and releases the semaphore once. The loop started by Run waits on the semaphore,
 * takes one action and runs it, which reads the file and completes the task.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Syvidor.Daltavia.Stubble.Loading
{
    internal class IoManager : IDisposable
    {
        private readonly ConcurrentDictionary<string, Task<byte[]>> _dataCache = new ConcurrentDictionary<string, Task<byte[]>>();
        private readonly BlockingCollection<Action> _ioActions = new BlockingCollection<Action>();
        /// <summary>
        /// Counts queued actions, so the loop's Wait returns once per Add and the Take that follows
        /// never has to block.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);

        private int _totalRequests;
        private int _finishedRequests;
        private int _isRunning;

        private readonly IFileSystem _fileSystem;
        private readonly EventTracer _tracer;
        private readonly ILog _log;

        public int TotalRequests => _totalRequests;
        public int FinishedRequests => _finishedRequests;
        public bool IsRunning => _isRunning == 1;

        public IoManager(IFileSystem fileSystem, EventTracer tracer, ILog log)
        {
            _fileSystem = fileSystem;
            _tracer = tracer;
            _log = log;
        }

        public void Run(CancellationToken ct)
        {
            // Exchange lets only one caller start the loop. A second Run while the loop is alive
            // returns without resetting the counters.
            if (Interlocked.Exchange(ref _isRunning, 1) == 1) return; // we were already running

            _totalRequests = 0;
            _finishedRequests = 0;

            try
            {
                // The loop runs on the thread pool and Run returns at once. It starts even with a
                // cancelled token, so its finally clears the running flag.
                Task.Run(() => LoadData(ct));
            }
            catch (TaskCanceledException)
            {
                // nop
            }
        }

        public void ClearCache()
        {
            _dataCache.Clear();
        }

        public async Task<Stream> GetDataStreamAsync(string path)
        {
            var byteData = await GetByteDataAsync(path);
            return new MemoryStream(byteData);
        }

        public long GetDataSize(string path) => _fileSystem.GetSizeInBytes(path);

        private Task<byte[]> GetByteDataAsync(string path)
        {
            // this check is racy! not a problem because the amount of added calls is limited
            if (_dataCache.TryGetValue(path, out var task)) return task;

            // Continuations run off the loop thread, so SetResult returns at once and the loop
            // moves on to the next load instead of running the awaiting code.
            var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (_dataCache.TryAdd(path, tcs.Task))
            {
                Interlocked.Increment(ref _totalRequests);
                AddIoAction(() => GetByteData(path, tcs));
                return tcs.Task;
            }

            // TryAdd fails only when another caller added the path in between, and the retry then
            // finds that entry through TryGetValue.
            return GetByteDataAsync(path); // try again
        }

        private void GetByteData(string path, TaskCompletionSource<byte[]> tcs)
        {
            try
            {
                // The size lookup sits inside the try, so if it throws, the task is faulted as
                // well.
                using var tracingScope = _tracer.TraceDuration(path, "IO")
                    .WithArgument("size", _fileSystem.GetSizeInBytes(path));
                var data = _fileSystem.GetDataStream(path);
                if (data == null) throw new ArgumentException($"Could not find file '{path}'.");
                var bytes = data.ReadAllBytesAndDispose();
                tcs.SetResult(bytes);
                // Only successful loads count as finished. A failed task stays in the cache, and
                // each later request for that path gets the same exception until ClearCache runs.
                Interlocked.Increment(ref _finishedRequests);
                _log.Debug($"[{Thread.CurrentThread.ManagedThreadId}] Loaded {path}");
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        }

        private void LoadData(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // Cancellation makes Wait throw OperationCanceledException, which ends the
                    // loop. Actions still queued stay in the collection, and the semaphore count
                    // still matches them for a later Run.
                    _signal.Wait(ct);

                    var action = _ioActions.Take();
                    action();
                }
            }
            catch (OperationCanceledException)
            {
                // no op
            }
            finally
            {
                Interlocked.Exchange(ref _isRunning, 0);
            }
        }

        private void AddIoAction(Action action)
        {
            _ioActions.Add(action);
            _signal.Release();
        }

        public void Dispose()
        {
            ClearCache();
            _ioActions?.Dispose();
            _signal?.Dispose();
        }
    }
}
