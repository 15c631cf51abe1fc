/*
 * Exercises ResourceLoaders and LoadingManager over a temp folder holding a.TXT with "first" and
 * b.txt with "broken". TextLoader handles "txt", records every text it reads and throws on
 * "broken". _loaders.Load only queues work; the work runs when StartAsync is called, and waiting
 * on its task means the queued loads are done. The progress tests add loading tasks directly and
 * hold some open with a TaskCompletionSource gate.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Runtime;
using Xunit;

namespace Syvidor.Tests.Player
{
    public class LoadingTests : IDisposable
    {
        private class TextLoader : ResourceLoaderBase, IDisposable
        {
            /// <summary>
            /// Loads can run on pool threads through Task.Run, hence the concurrent queue.
            /// </summary>
            public readonly ConcurrentQueue<string> Texts = new ConcurrentQueue<string>();
            public bool IsDisposed;

            public TextLoader(ILog log) : base(log) { }

            protected override string[] SupportedFileExtensions => new[] { "txt" };

            protected override async Task<ResourceLoaderResult> LoadInternalAsync(string path, LoadingContext context)
            {
                // The data returned by GetDataAsync is read whole and disposed in one step.
                var text = (await context.GetDataAsync(path)).ReadAllTextAndDispose();
                if (text == "broken")
                    throw new InvalidOperationException("broken text");
                Texts.Enqueue(text);
                return ResourceLoaderResult.FromSuccess(path);
            }

            /// <summary>
            /// Unloading always reports success.
            /// </summary>
            protected override bool UnloadInternal(string path, string[] runtimeFileDependencyPaths) => true;

            public void Dispose() => IsDisposed = true;
        }

        private readonly ListLog _log = new ListLog();
        /// <summary>
        /// The upper-case extension shows that a.TXT still reaches the "txt" loader.
        /// </summary>
        private readonly TempFolder _folder = new TempFolder(("a.TXT", "first"), ("b.txt", "broken"));
        private readonly LoadingManager _loadingManager;
        private readonly ResourceLoaders _loaders;

        public LoadingTests()
        {
            // The third argument runs each piece of work with Task.Run.
            _loadingManager = new LoadingManager(new LocalFileSystem(_folder.Path), _log, a => Task.Run(a));
            _loaders = new ResourceLoaders(_loadingManager, _log);
        }

        public void Dispose()
        {
            // The manager is disposed before the folder is deleted.
            _loadingManager.Dispose();
            _folder.Dispose();
        }

        [Fact]
        public void ALoadGoesToTheFirstLoaderOfTheExtension()
        {
            var first = new TextLoader(_log);
            var second = new TextLoader(_log);
            // Both loaders claim "txt". The assertions below require that only the first
            // registered loader gets the load.
            _loaders.Register(first);
            _loaders.Register(second);

            var loading = _loaders.Load(_folder["a.TXT"]);
            // Waiting for the run before reading Result ensures the load has completed.
            _loadingManager.StartAsync().Wait();

            Assert.True(loading.Result.Success);
            Assert.Equal(new[] { "first" }, first.Texts);
            Assert.Empty(second.Texts);
            Assert.Equal(new[] { _folder["a.TXT"] }, first.LoadedPaths);
        }

        [Fact]
        public void FailuresAreResultsAndLogged()
        {
            var loader = new TextLoader(_log);
            _loaders.Register(loader);

            var broken = _loaders.Load(_folder["b.txt"]);
            // c.png exists neither on disk nor for any loader, so no loader can take it.
            var unknown = _loaders.Load(_folder["c.png"]);
            _loadingManager.StartAsync().Wait();

            // Neither failure throws. Both come back as unsuccessful results, the loader's
            // exception message reaches the log, and the failed load is not added to LoadedPaths.
            Assert.False(broken.Result.Success);
            Assert.False(unknown.Result.Success);
            Assert.Empty(loader.LoadedPaths);
            Assert.Contains("broken text", _log.Text);
            Assert.Contains("No resource loader can load", _log.Text);
        }

        [Fact]
        public void UnregisteringDisposesTheLoader()
        {
            var loader = new TextLoader(_log);
            _loaders.Register(loader);

            _loaders.Unregister(loader);

            Assert.True(loader.IsDisposed);
            // After Unregister, looking the loader up by type finds nothing.
            Assert.Null(_loaders.GetLoaderOrDefault<TextLoader>());
        }

        [Fact]
        public void ProgressCountsFinishedWorkAgainstTheExpected()
        {
            var gate = new TaskCompletionSource<bool>();
            // With 4 expected tasks, two finish at once and two wait on the gate, so progress
            // should stop at 2 of 4, which is 50. SpinUntil gives up after 5 s so that a stall
            // fails the assert instead of hanging.
            _loadingManager.SetExpectedWorkNumbers(4, 0);
            _loadingManager.AddLoadingTask(_ => Task.CompletedTask);
            _loadingManager.AddLoadingTask(_ => Task.CompletedTask);
            _loadingManager.AddLoadingTask(_ => gate.Task);
            _loadingManager.AddLoadingTask(_ => gate.Task);

            var run = _loadingManager.StartAsync();
            SpinWait.SpinUntil(() => _loadingManager.Progress >= 50, 5000);
            var halfway = _loadingManager.Progress;
            gate.SetResult(true);
            run.Wait();

            Assert.Equal(50, halfway);
            Assert.True(_loadingManager.IsFinished);
        }

        [Fact]
        public void WithoutExpectedNumbersLoadingFinishesWithItsWork()
        {
            var gate = new TaskCompletionSource<bool>();
            _loadingManager.AddLoadingTask(_ => gate.Task);

            var run = _loadingManager.StartAsync();
            // With no expected numbers, the run counts as unfinished while its only task still
            // waits on the gate.
            var finishedEarly = _loadingManager.IsFinished;
            gate.SetResult(true);
            run.Wait();

            Assert.False(finishedEarly);
            Assert.True(_loadingManager.IsFinished);
        }

        [Fact]
        public void WorkAddedByARunningTaskRunsInThatRun()
        {
            var ran = false;
            // The task adds work through its context and awaits it. The run must include that work
            // and still end, and the 10 s limit turns a hang into a failure.
            _loadingManager.AddLoadingTask(async context => await context.AddWork(() => ran = true));

            Assert.True(_loadingManager.StartAsync().Wait(10000), "The run did not end.");
            Assert.True(ran);
        }

        [Fact]
        public void ALaterRunStartsOnlyItsOwnTasks()
        {
            var runs = 0;
            _loadingManager.AddLoadingTask(_ => Task.Run(() => Interlocked.Increment(ref runs)));
            _loadingManager.StartAsync().Wait();

            // The second run receives only its own task list, so the counter stays at 1 and the
            // first run's task does not run again.
            _loadingManager.StartAsync(new Func<LoadingContext, Task>[] { _ => Task.CompletedTask }).Wait();

            Assert.Equal(1, runs);
        }
    }
}
