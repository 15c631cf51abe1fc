/*
 * Exposes a directory tree on the local disk through IFileSystem. The root is made absolute once
 * at construction, and entry listings enumerate it recursively on each access.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.Loading
{
    /// <summary>
    ///     A file system implementation sourcing files from the local file system.
    /// </summary>
    [ComVisible(false)]
    public class LocalFileSystem : IFileSystem
    {
        private readonly string _rootDirectory;

        /// <summary>
        /// Walks the whole directory tree on every read, because EntryPaths is not cached.
        /// </summary>
        public int NumEntries => EntryPaths.Count();
        public IEnumerable<string> EntryPaths => Directory.EnumerateFiles(_rootDirectory, "*.*", SearchOption.AllDirectories);

        /// <param name="rootDirectory">Path to the directory to root the file system at.</param>
        public LocalFileSystem(string rootDirectory)
        {
            _rootDirectory = Path.GetFullPath(rootDirectory);
        }

        public bool DoesExist(string entryPath)
        {
            if (string.IsNullOrWhiteSpace(entryPath)) return false;
            return File.Exists(Path.GetFullPath(entryPath));
        }

        public Stream GetDataStream(string entryPath)
        {
            // The file's bytes are read into memory up front, and callers receive a MemoryStream
            // holding them.
            var memStr = new MemoryStream(File.OpenRead(entryPath).ReadAllBytesAndDispose());
            return memStr;
        }

        public long GetSizeInBytes(string entryPath)
        {
            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            var info = new FileInfo(entryPath);
            return info.Length;
        }
    }
}
