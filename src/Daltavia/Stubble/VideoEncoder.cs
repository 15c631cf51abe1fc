using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using OpenGL;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// Writes each rendered frame as DIR/frame_000000.png, … and the audio samples handed to it
    /// for those frames as DIR/audio.wav (16-bit PCM).
    /// </summary>
    internal class VideoEncoder
    {
        private readonly string _directory;
        private readonly MemoryStream _samples = new MemoryStream();
        private byte[] _frameSamples = new byte[0];
        private int _frameIndex;

        public VideoEncoder(string directory)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// The samples of the frame to come: they are kept when that frame is encoded.
        /// </summary>
        public void AddSamples(short[] samples)
        {
            _frameSamples = new byte[samples.Length * sizeof(short)];
            Buffer.BlockCopy(samples, 0, _frameSamples, 0, _frameSamples.Length);
        }

        /// <summary>
        /// Reads the frame from the back buffer, so call it before the buffers are swapped.
        /// </summary>
        public void EncodeFrame(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                GL.ReadBuffer(DrawBufferMode.Back);
                GL.ReadPixels(0, 0, width, height, OpenGL.PixelFormat.Bgra, DataType.UnsignedByte, data.Scan0);
                bitmap.UnlockBits(data);
                // GL rows start at the bottom.
                bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
                bitmap.Save(Path.Combine(_directory, $"frame_{_frameIndex++:000000}.png"), ImageFormat.Png);
            }

            _samples.Write(_frameSamples, 0, _frameSamples.Length);
            _frameSamples = new byte[0];
        }

        public void WriteAudio(int channels, int frequency)
        {
            using (var writer = new BinaryWriter(File.Create(Path.Combine(_directory, "audio.wav"))))
            {
                var dataLength = (int)_samples.Length;
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                writer.Write(36 + dataLength);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(frequency);
                writer.Write(frequency * channels * sizeof(short));
                writer.Write((short)(channels * sizeof(short)));
                writer.Write((short)16);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(dataLength);
                _samples.WriteTo(writer.BaseStream);
            }
        }
    }
}
