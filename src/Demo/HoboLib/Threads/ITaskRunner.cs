/*
 * Starts actions with StartNew and blocks in WaitForAll.
 */
using System;

namespace Syvidor.Demo.HoboLib.Threads
{
    public interface ITaskRunner
    {
        void StartNew(Action action);
        void WaitForAll();
    }
}
