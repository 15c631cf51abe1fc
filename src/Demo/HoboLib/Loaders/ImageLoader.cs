/*
 * Reads images through the LoadingContext and fills an Image, choosing the decoder by file
 * extension. Common bitmap formats are decoded by System.Drawing into 8-bit, four-channel bytes,
 * and Radiance RGBE files into three-channel floats. Load blocks on the context's fetch, while
 * LoadAsync decodes in a continuation; both dispose the stream and time the decode with
 * TraceDuration. WritePPM writes an Image back out as plain-text PPM.
 */
using Syvidor.Daltavia.Stubble.Loading;

using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Syvidor.Demo.HoboLib.Loaders
{
    public class ImageLoader
    {
        private readonly LoadingContext _context;
        /// <summary>
        /// Entries are lowercase and have no dot, matching the form GetExtensionFrom returns.
        /// </summary>
        public static readonly string[] SupportedBitmapExtensions = { "bmp", "gif", "exif", "png", "tiff", "jpg", "jpeg", "jpe", "jfif" };
        public ImageLoader(LoadingContext context)
        {
            _context = context;
        }

        public Task LoadAsync(string filename, Image img)
        {
            return _context.GetDataAsync(filename).ContinueWith(task =>
            {
                // Reading Result rethrows a failed fetch as an AggregateException, so the returned
                // task faults without any decoding taking place.
                var stream = task.Result;

                using (stream)
                using (_context.TraceDuration(filename, "image"))
                    LoadFromStream(stream, img, filename);
            });
        }

        public void Load(string filename, Image img)
        {
            using (var stream = _context.GetDataAsync(filename).GetAwaiter().GetResult())
            using (_context.TraceDuration(filename, "image"))
				LoadFromStream(stream, img, filename);
        }

        /// <summary>
        /// An unsupported extension is only logged, and the Image is left untouched.
        /// </summary>
        private void LoadFromStream(Stream stream, Image img, string filename)
        {
            if (SupportedBitmapExtensions.Contains(GetExtensionFrom(filename)))
                LoadBitmap(stream, img);
            else if (GetExtensionFrom(filename) == "hdr")
                LoadHdr(stream, img);
            else
                Logger.Log(String.Format("[hobo] warning: Could not load image with unexpected extension from {0}.", filename));
        }

        /// <summary>
        /// For example, "Sky.HDR" yields "hdr", and a name without an extension yields an empty
        /// string.
        /// </summary>
        private static string GetExtensionFrom(string filename)
        {
            return Path.GetExtension(filename ?? "").TrimStart('.').ToLowerInvariant();
        }

        /// <summary>
        /// Uses the byte data when present; otherwise float data is clamped to 0..1 and scaled by
        /// 255 with truncation, so 0.5 becomes 127 and 1.7 becomes 255.
        /// </summary>
        public void WritePPM(String filename, Image img)
        {
            byte[] bytes = img.ByteData;
            if (bytes == null)
            {
                bytes = new byte[img.FloatData.Length];
                for (int i = 0; i < img.FloatData.Length; ++i)
                {
                    float b = img.FloatData[i];
                    if (b < 0) b = 0;
                    if (b > 1) b = 1;
                    bytes[i] = (byte)(b * 255);
                }
            }

            var sw = new StreamProvider().GetStreamWriter(filename);
            // P3 is the ASCII PPM variant, and 255 is the maximum sample value.
            sw.WriteLine("P3");
            sw.WriteLine(String.Format("{0} {1}", img.Width, img.Height));
            sw.WriteLine("255");
            sw.WriteLine("");

            // Byte data is in LoadBitmap's BGRA order, float data in RGB order.
            int blueOffset = img.ByteData != null ? 0 : 2;
            for (int y = 0; y < img.Height; ++y)
            {
                String rowStr = "";
                for (int x = 0; x < img.Width; ++x)
                {
                    // Pixels are Channels samples apart, so four-channel bytes skip their alpha
                    // sample and three-channel floats read consecutive samples.
                    byte b = bytes[(y * img.Width + x) * img.Channels + blueOffset];
                    byte g = bytes[(y * img.Width + x) * img.Channels + 1];
                    byte r = bytes[(y * img.Width + x) * img.Channels + 2 - blueOffset];
                    rowStr = rowStr + r + " " + g + " " + b + "  ";
                }
                sw.WriteLine(rowStr);
            }

            sw.Close();
        }

        /// <summary>
        /// Reads single bytes up to '\n' or the end of the stream; the newline is dropped, a '\r'
        /// is kept, and each byte maps to one char.
        /// </summary>
        private static String GetLine(Stream stream)
        {
            int character = stream.ReadByte();
            String line = "";
            for (; character >= 0 && character != '\n'; character = stream.ReadByte())
                line += System.Convert.ToChar(character);
            return line;
        }

        /// <summary>
        /// Each mantissa is scaled by 2^(exponent-136), so r=128 with exponent 129 gives 128·2^-7 =
        /// 1.0; an exponent byte of 0 encodes black.
        /// </summary>
        private static void ConvertRgbeToRgb(float[] output, int oidx, byte[] input, int iidx)
        {
            uint exponent = input[iidx + 3];
            if (exponent != 0)
            {
                uint r = input[iidx + 0];
                uint g = input[iidx + 1];
                uint b = input[iidx + 2];

                // how much to shift the exponent, including byte normalizing
                int shift = (int)exponent - 128 - 8; // 2^exp * 1/(2^8)

                float factor = (float)System.Math.Pow(2.0, shift);
                output[oidx + 0] = r * factor;
                output[oidx + 1] = g * factor;
                output[oidx + 2] = b * factor;
            }
            else
            {
                output[oidx + 0] = 0;
                output[oidx + 1] = 0;
                output[oidx + 2] = 0;
            }
        }

        private static void LoadHdr(Stream stream, Image img)
        {
            // Header lines are read up to the first empty line, and the next line must be the
            // resolution in "-Y <height> +X <width>" form.
            var identifier = GetLine(stream);

            // must be radiance file
            if (identifier != "#?RADIANCE" &&
                identifier != "#?RGBE")
                throw new InvalidOperationException("HoboHdrLoader: unknown file identifier");

            var line = GetLine(stream);
            while (line.Length > 0)
            {
                if (line.StartsWith("FORMAT=") && line != "FORMAT=32-bit_rle_rgbe")
                    throw new InvalidOperationException("HoboHdrLoader: unknown encoding");

                line = GetLine(stream);
            }

            line = GetLine(stream);
            String[] dimstrs = line.Split(' ');

            if (dimstrs.Length != 4)
                throw new InvalidOperationException("HoboHdrLoader: invalid header format");

            if (dimstrs[0] != "-Y")
                throw new InvalidOperationException("HoboHdrLoader: unknown y direction");

            if (dimstrs[2] != "+X")
                throw new InvalidOperationException("HoboHdrLoader: unknown x direction");

            // For example, "-Y 512 +X 1024" gives height 512 and width 1024.
            int height = StringHelper.ParseInt(dimstrs[1]);
            int width = StringHelper.ParseInt(dimstrs[3]);
            
            float[] data = new float[width * height * 3];
            byte[] scanline = new byte[width * 4];
            byte[] bytes = new byte[4];

            // Widths outside 8..32767 cannot use run-length scanlines, so the pixels are read as
            // flat four-byte RGBE.
            if (width < 8 || width >= 32768)
            {
                // uncompressed RGBE pixels, converted one by one
                for (int y=0; y< height; ++y)
                {
                    for (int x=0; x< width; ++x)
                    {
                        stream.Read(bytes, 0, 4);
                        ConvertRgbeToRgb(data, (y*width+x)*3, bytes, 0);
                    }
                }
            }
            else
            {
                for (int y=0; y< height; ++y)
                {
                    // A run-length scanline starts with bytes 2 and 2, followed by the high byte
                    // of the length with its top bit clear.
                    int first = stream.ReadByte();
                    int second = stream.ReadByte();
                    int scanlinelength = stream.ReadByte();

                    // Any other prefix means flat pixel data: these four bytes form the first
                    // pixel, the remaining pixels are read in order, and the scanline loop ends.
                    if (!(first == 2 && second == 2 && ((scanlinelength & 128) == 0)))
                    {
                        // uncompressed RGBE pixels, the first one is already read
                        bytes[0] = (byte)first;
                        bytes[1] = (byte)second;
                        bytes[2] = (byte)scanlinelength;
                        bytes[3] = (byte)stream.ReadByte();
                        ConvertRgbeToRgb(data, 0, bytes, 0);

                        for (int y2 = 0; y2 < height; ++y2)
                        {
                            for (int x2 = (y2 == 0 ? 1 : 0); x2 < width; ++x2)
                            {
                                stream.Read(bytes, 0, 4);
                                ConvertRgbeToRgb(data, (y2 * width + x2) * 3, bytes, 0);
                            }
                        }
                        break;
                    }

                    // The length is 16-bit big-endian, so bytes 0x04 and 0x00 give 1024, which
                    // must equal the width.
                    scanlinelength = scanlinelength << 8;
                    scanlinelength = scanlinelength | stream.ReadByte();
                    if (scanlinelength != width)
                        throw new InvalidOperationException("HoboHdrLoader: invalid scanline length");

                    // Each scanline stores its four components as separate planes (all R, then G,
                    // B and E), which are interleaved here at column*4+i.
                    for (int i=0; i<4; ++i)
                    {
                        int column = 0;
                        int bytesleft = width;
                        while (bytesleft > 0)
                        {
                            byte nrun = (byte)stream.ReadByte();
                            // A count above 128 is a run: "130 7" writes two 7s. A smaller count
                            // is followed by that many literal bytes, and either form is rejected
                            // if it would pass the width.
                            if (nrun > 128)
                            {
                                byte val = (byte)stream.ReadByte();
                                nrun -= 128;
                                if (nrun > bytesleft)
                                    throw new InvalidOperationException("HoboHdrLoader: invalid rle data");

                                for (int j=0; j<nrun; ++j)
                                {
                                    scanline[column*4+i] = val;
                                    ++column;
                                }
                            }
                            else
                            {

                                if (nrun > bytesleft)
                                    throw new InvalidOperationException("HoboHdrLoader: invalid raw data");

                                for (int j=0; j<nrun; ++j)
                                {
                                    scanline[column*4+i] = (byte)stream.ReadByte();
                                    column++;
                                }
                            }

                            bytesleft = width - column;
                        }
                    }

                    for (int x = 0; x < width; ++x)
                        ConvertRgbeToRgb(data, (y * width + x) * 3, scanline, x * 4);
                }
            }

            // Three floats per pixel, in RGB order.
            img.SetFloats(width, height, 3, data);
        }

        private static void LoadBitmap(Stream stream, Image img)
        {
            using Bitmap bitmap = new Bitmap(stream);
            Rectangle bounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            // Format32bppArgb lays each pixel out in memory as B, G, R, A on little-endian
            // machines, and with 32 bits per pixel each row is exactly Width*4 bytes, so one
            // contiguous copy covers every row.
            var bits = bitmap.LockBits(bounds, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            IntPtr ptr = bits.Scan0;
            byte[] data = new byte[bitmap.Width * bitmap.Height * 4];
            System.Runtime.InteropServices.Marshal.Copy(ptr, data, 0, bitmap.Width * bitmap.Height * 4);
            bitmap.UnlockBits(bits);

            img.SetBytes(bitmap.Width, bitmap.Height, 4, data);
        }
    }
}
