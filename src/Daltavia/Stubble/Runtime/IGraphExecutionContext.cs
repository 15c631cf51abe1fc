/*
 * Gives callbacks a time value and a way to set named node pins.
 */
using System;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    [ComVisible(false)]
    public interface IGraphExecutionContext
    {
        double Time { get; }

        void SetPinValue(string nodeName, string pinName, Object value);
    }
}
