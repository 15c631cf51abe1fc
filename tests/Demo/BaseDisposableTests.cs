/*
 * Pins down the reference counting in BaseDisposable: AcquireResources runs only for the first
 * Acquire, each Dispose releases one hold, and the last one runs DisposeResources and then
 * OnDispose. The name given to the base constructor appears in the errors it throws.
 */
using System;
using System.Collections.Generic;
using Syvidor.Demo.HoboLib;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class BaseDisposableTests
    {
        /// <summary>
        /// Records each hook call in order so the tests can check exactly when acquisition and
        /// release happen.
        /// </summary>
        private class Resource : BaseDisposable
        {
            public readonly List<string> Events = new List<string>();

            public Resource(bool allowUnacquiredDispose = false) : base("shared stage")
            {
                // This is set after the base constructor has run; when true, a Dispose with no
                // prior Acquire still goes through.
                _allowUnacquiredDispose = allowUnacquiredDispose;
                OnDispose = () => Events.Add("OnDispose");
            }

            protected override void AcquireResources() => Events.Add("acquire");

            protected override void DisposeResources() => Events.Add("dispose");
        }

        [Fact]
        public void HoldersShareOneAcquireAndTheLastDisposeFrees()
        {
            var resource = new Resource();
            resource.Acquire();
            resource.Acquire();

            resource.Dispose();
            Assert.Equal(new[] { "acquire" }, resource.Events);

            resource.Dispose();
            Assert.Equal(new[] { "acquire", "dispose", "OnDispose" }, resource.Events);
        }

        [Fact]
        public void DisposingWhatWasNeverAcquiredThrowsUnlessAllowed()
        {
            var resource = new Resource();
            // A Dispose with no holder throws before any hook runs, so Events stays empty.
            var error = Assert.Throws<InvalidOperationException>(() => resource.Dispose());
            Assert.Contains("shared stage", error.Message);
            Assert.Empty(resource.Events);

            var allowed = new Resource(allowUnacquiredDispose: true);
            allowed.Dispose();
            Assert.Equal(new[] { "dispose", "OnDispose" }, allowed.Events);
        }

        [Fact]
        public void AssertAcquiredThrowsNamingTheObjectUntilAcquired()
        {
            var resource = new Resource();
            Assert.Contains("shared stage", Assert.Throws<InvalidOperationException>(() => resource.AssertAcquired()).Message);

            resource.Acquire();
            resource.AssertAcquired();

            resource.Dispose();
            Assert.Throws<InvalidOperationException>(() => resource.AssertAcquired());
        }
    }
}
