/*
 * Checks that ThreadedTaskRunner.WaitForAll also waits for a task started from inside another
 * task; the inner task sleeps 200 ms, so it would still be pending if only the outer task were
 * awaited.
 */
using System.Threading;
using Syvidor.Demo.HoboLib.Threads;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class TaskRunnerTests
    {
        [Fact]
        public void WaitingCoversTasksThatRunningOnesStarted()
        {
            var runner = new ThreadedTaskRunner();
            var done = false;
            runner.StartNew(() => runner.StartNew(() => { Thread.Sleep(200); done = true; }));

            runner.WaitForAll();

            Assert.True(done);
        }
    }
}
