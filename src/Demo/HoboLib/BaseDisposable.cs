using System;

namespace Syvidor.Demo.HoboLib
{
    /// <summary>
    /// A reference-counted resource owner: the first Acquire creates the resources and the matching
    /// last Dispose frees them, so shared textures and shader stages live while anyone holds them.
    /// </summary>
    public abstract class BaseDisposable : IDisposable
    {
        int _acquireCount;

        /// <summary>
        /// Lets Dispose run without a prior Acquire instead of throwing (the window framebuffer).
        /// </summary>
        protected bool _allowUnacquiredDispose;

        public string Name { get; }

        /// <summary>
        /// Runs after DisposeResources when the last holder disposes.
        /// </summary>
        public Action OnDispose { get; set; }

        protected BaseDisposable(string name)
        {
            Name = name;
        }

        public void Acquire()
        {
            if (_acquireCount++ == 0)
                AcquireResources();
        }

        public void Dispose()
        {
            if (_acquireCount == 0 && !_allowUnacquiredDispose)
                throw new InvalidOperationException(string.Format("HoboLib: '{0}' disposed without being acquired", Name));
            if (_acquireCount > 0)
                --_acquireCount;
            if (_acquireCount == 0)
            {
                DisposeResources();
                OnDispose?.Invoke();
            }
        }

        public void AssertAcquired()
        {
            if (_acquireCount == 0)
                throw new InvalidOperationException(string.Format("HoboLib: '{0}' is not acquired", Name));
        }

        protected abstract void AcquireResources();

        protected abstract void DisposeResources();
    }
}
