/*
 * Disposes an object held in a variable and clears that variable, so a second call finds null and
 * does nothing.
 */
using System;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    internal static class Util
    {
        public static void SafeDispose<T>(ref T disposable) where T : class, IDisposable
        {
            disposable?.Dispose();
            disposable = null;
        }
    }
}
