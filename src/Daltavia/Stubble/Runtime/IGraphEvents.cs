/*
 * Registers a callback against a graph name and an execution phase; the callback receives an
 * execution context.
 */
using System;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    [ComVisible(false)]
    public interface IGraphEvents
    {
        void RegisterCallbackFor(string graphName, ExecutionPhase phase, Action<IGraphExecutionContext> callback);
    }
}
