/*
 * A disposable scope that takes named arguments and returns a scope, so calls can chain.
 */
using System;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Loading
{
    [ComVisible(false)]
    public interface ITracingScope : IDisposable
    {
        ITracingScope WithArgument(string name, Object value);
    }
}
