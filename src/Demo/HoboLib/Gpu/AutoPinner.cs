using System;
using System.Runtime.InteropServices;

namespace Syvidor.Demo.HoboLib.Gpu
{
    /// <summary>
    /// Pins an array for as long as it lives, so its address can be handed to GL.
    /// </summary>
    public class AutoPinner : IDisposable
    {
        GCHandle _handle;

        public AutoPinner(Array array)
        {
            _handle = GCHandle.Alloc(array, GCHandleType.Pinned);
        }

        public static implicit operator IntPtr(AutoPinner pinner)
        {
            return pinner._handle.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            _handle.Free();
        }
    }
}
