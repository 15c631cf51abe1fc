/*
 * Finds zip entries by path, ignoring case and slash direction, and returns an entry's content as
 * an in-memory stream. Each access locks on the archive object.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Syvidor.Daltavia.Stubble
{
	internal static class ZipArchiveExtensions
	{
		public static Stream GetStream(this ZipArchive archive, string path)
		{
			lock (archive)
			{
				var entry = archive.GetEntryIgnoreCase(path);
				// A missing entry returns null, after pausing any attached debugger.
				if ( entry == null )
				{
					if (Debugger.IsAttached)
						Debugger.Break();
					return null;
				}

				// The content is copied into a MemoryStream, so the caller reads from memory
				// instead of from the archive.
				return new MemoryStream(entry.Open().ReadAllBytesAndDispose());
			}
		}

		public static ZipArchiveEntry GetEntryIgnoreCase(this ZipArchive archive, string path)
		{
			lock (archive)
			{
				// Backslashes become forward slashes and doubled slashes are collapsed, so
				// "Textures\\Wood.png" becomes "Textures/Wood.png" before the case-insensitive
				// match.
				path = path.Replace('\\', '/').Replace("//", "/");
				return archive.Entries.FirstOrDefault(entry => entry.FullName.Equals(path, System.StringComparison.OrdinalIgnoreCase));
			}
		}
	}
}
