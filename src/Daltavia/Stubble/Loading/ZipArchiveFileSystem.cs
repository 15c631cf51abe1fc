/*
 * Adapts a ZipArchive to IFileSystem. Lookups go through NormalizePath, which turns a relative
 * path into an entry name relative to the current working directory. Entries are matched ignoring
 * case. Disposing the file system disposes the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Syvidor.Daltavia.Stubble.Loading
{
    internal class ZipArchiveFileSystem : IFileSystem, IDisposable
    {
        private readonly ZipArchive _archive;

        public int NumEntries => _archive.Entries.Count;
        public IEnumerable<string> EntryPaths => _archive.Entries.Select(entry => entry.FullName);

        public ZipArchiveFileSystem(ZipArchive archive)
        {
            _archive = archive;
        }

        public bool DoesExist(string entryPath)
        {
            entryPath = NormalizePath(entryPath);
            var entry = _archive.GetEntryIgnoreCase(entryPath);
            return entry != null;
        }

        public Stream GetDataStream(string entryPath)
        {
            entryPath = NormalizePath(entryPath);
            return _archive.GetStream(entryPath);
        }

        public void Dispose()
        {
            _archive?.Dispose();
        }

        public long GetSizeInBytes(string entryPath)
        {
            // Returns -1 when no entry matches.
            entryPath = NormalizePath(entryPath);
            var entry = _archive.GetEntryIgnoreCase(entryPath);
            if (entry != null) return entry.Length;
            return -1;
        }

        /// <summary>
        /// Example: with current directory /app, "data/a.png" resolves to /app/data/a.png and
        /// returns "data/a.png". Null, blank and rooted paths are returned unchanged. Anything that
        /// resolves outside the current directory, such as "../x", throws ArgumentException.
        /// </summary>
        private static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return path;

            if (Path.IsPathRooted(path)) return path;

            var fullPath = Path.GetFullPath(path);
            var currentDirectory = Environment.CurrentDirectory + Path.DirectorySeparatorChar;
            if (fullPath.StartsWith(currentDirectory)) return fullPath.Substring(currentDirectory.Length);

            throw new ArgumentException($"Malformed zip archive path '{path}'.");
        }
    }
}
