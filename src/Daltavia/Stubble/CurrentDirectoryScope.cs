using System;
using System.IO;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// Makes the directory, created when missing, the current one until disposed.
    /// </summary>
    internal sealed class CurrentDirectoryScope : IDisposable
    {
        private readonly string _previousDirectory = Environment.CurrentDirectory;

        public CurrentDirectoryScope(string directory)
        {
            Directory.CreateDirectory(directory);
            Environment.CurrentDirectory = directory;
        }

        public void Dispose() => Environment.CurrentDirectory = _previousDirectory;
    }
}
