/*
 * Runs each action synchronously on the calling thread inside StartNew, so exceptions surface
 * there and WaitForAll has nothing left to wait for.
 */
using System;
using System.Collections.Concurrent;

namespace Syvidor.Demo.HoboLib.Threads
{
    public class ImmediateTaskRunner : ITaskRunner
    {
        public ImmediateTaskRunner()
        {

        }

        public void StartNew(Action action)
        {
            action();
        }

        public void WaitForAll()
        {
        }
    }
}
