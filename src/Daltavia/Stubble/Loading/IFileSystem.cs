/*
 * Describes a collection of path-keyed entries that can be counted, listed, checked for existence,
 * opened as streams and sized in bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Loading
{
    [ComVisible(false)]
    public interface IFileSystem
    {
        int NumEntries { get; }

        IEnumerable<string> EntryPaths { get; }

        bool DoesExist(string entryPath);

        Stream GetDataStream(string entryPath);

        long GetSizeInBytes(string entryPath);
    }
}
