/*
 * Reads a whole stream into memory and disposes it. The text variant decodes as UTF-8 unless a
 * byte order mark names another encoding, and disposing the reader closes the stream.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
    [ComVisible(false)]
    public static class StreamExtensions
    {
        public static byte[] ReadAllBytesAndDispose(this Stream stream)
        {
            using (stream)
            using (var memStream = new MemoryStream())
            {
                stream.CopyTo(memStream);
                return memStream.ToArray();
            }
        }

        public static string ReadAllTextAndDispose(this Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
