using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using OpenGL;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Demo
{
    public static class ScreenCapture
    {
        /// <summary>
        /// Takes a screenshot and saves to the next available .png file
        /// </summary>
        public static string SaveToNextFile()
        {
            var screenShotPath = GetNextScreenShotPath();
            SaveToFile(screenShotPath);
            return screenShotPath;
        }

        /// <summary>
        /// Saves a screenshot to the specified path
        /// </summary>
        public static void SaveToFile(string screenShotPath)
        {
            using (var bitmap = CreateBitmap())
            {
                bitmap.Save(screenShotPath);
            }
        }

        public static Bitmap CreateBitmap()
        {
            var player = DemoPlayer.Instance;

            var width = (int)player.RenderWidth;
            var height = (int)player.RenderHeight;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // Four bytes per pixel, matching the packed RGBA read below.
                buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4 * width * height);
                if (buffer == IntPtr.Zero)
                    throw new OutOfMemoryException("Could not create screenshot bitmap.");

                var outputFormat = OpenGL.PixelFormat.Rgba;
                GL.ReadBuffer(DrawBufferMode.Front);
                // Reads the front buffer, so the capture is the last presented frame. With
                // UnsignedInt_8_8_8_8 each pixel is one uint with red in the high byte and alpha
                // in the low byte.
                GL.ReadPixels(0, 0, width, height, outputFormat, DataType.UnsignedInt_8_8_8_8, buffer);
                uint numPixels = (uint)(width * height);
                RemoveAlphaChannelFrom(buffer, numPixels);

                return CreateBitmapFrom(buffer, width, height);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Shifting each uint right by 8 drops alpha and leaves 0x00RRGGBB, the layout
        /// Format32bppRgb expects; the top byte is set to opaque, since Mono's GDI+ keeps it as
        /// alpha when saving.
        /// </summary>
        private unsafe static void RemoveAlphaChannelFrom(IntPtr buffer, uint numPixels)
        {
            uint* data = (uint*)buffer.ToPointer();

            for (uint i = 0; i < numPixels; ++i)
            {
                (*data) = ((*data) >> 8) | 0xFF000000;
                data += 1;
            }
        }

        private static Bitmap CreateBitmapFrom(IntPtr buffer, int width, int height)
        {
            var stride = 4 * width;
            // A copy, since the caller frees the buffer.
            using (var view = new Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, buffer))
            {
                // flip it upside down because GL rows start at the bottom; the view, since Mono's
                // GDI+ leaves a copy made with new Bitmap(image) unflipped
                view.RotateFlip(RotateFlipType.RotateNoneFlipY);
                return new Bitmap(view);
            }
        }

        private static string GetNextScreenShotPath()
        {
            var implAssemblyPath = Path.GetDirectoryName(typeof(DemoPlayer).Assembly.Location);
            // Falls back to the working directory when the assembly directory is null.
            var gameDirectory = implAssemblyPath ?? System.Environment.CurrentDirectory;

            int i = 1;
            string nextScreenShotPath;
            do
            {
                // Tries "screenshot 1.png", "screenshot 2.png" and so on, and returns the first
                // name not yet on disk.
                nextScreenShotPath = Path.Combine(gameDirectory, string.Format("screenshot {0}.png", i++));
            }
            while (File.Exists(nextScreenShotPath));

            return nextScreenShotPath;
        }
    }
}
