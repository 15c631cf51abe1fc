using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using OpenGL;
using OpenTK;
using OpenTK.Graphics;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Gpu;
using Xunit;

namespace Syvidor.Tests.Render
{
    /// <summary>
    /// A hidden window whose GL 4.3 core context stays current on one thread of its own; the tests
    /// hand all their GL work to that thread with Run.
    /// </summary>
    public sealed class GlFixture : IDisposable
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public GlFixture()
        {
            var ready = new TaskCompletionSource<bool>();
            _thread = new Thread(() =>
            {
                GameWindow window;
                try
                {
                    window = new GameWindow(64, 64, GraphicsMode.Default, "test", GameWindowFlags.Default,
                        DisplayDevice.Default, 4, 3, GraphicsContextFlags.ForwardCompatible);
                }
                catch (Exception e)
                {
                    ready.SetException(e);
                    return;
                }
                ready.SetResult(true);
                using (window)
                    foreach (var action in _work.GetConsumingEnumerable())
                        action();
            }) { IsBackground = true, Name = "GL" };
            _thread.Start();
            ready.Task.GetAwaiter().GetResult();
        }

        public void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Dispose()
        {
            _work.CompleteAdding();
            _thread.Join();
        }
    }

    [CollectionDefinition("GL")]
    public class GlCollection : ICollectionFixture<GlFixture>
    {
    }

    /// <summary>
    /// Floats read back from a texture level, RGBA or depth, row 0 first (GL's bottom row, the first row uploaded).
    /// </summary>
    internal class Pixels
    {
        public int Width { get; }
        public int Height { get; }
        public int Channels { get; }
        public float[] Data { get; }

        private Pixels(int width, int height, int channels, float[] data)
        {
            Width = width;
            Height = height;
            Channels = channels;
            Data = data;
        }

        public float this[int x, int y, int channel = 0] => Data[(y * Width + x) * Channels + channel];

        public static Pixels Read(BaseTexture texture, TextureTarget target = TextureTarget.Texture2D, int level = 0, PixelFormat format = PixelFormat.Rgba)
        {
            var (width, height) = (texture.Width >> level, texture.Height >> level);
            var channels = format == PixelFormat.DepthComponent ? 1 : 4;
            var data = new float[width * height * channels];
            texture.Bind(0);
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { GL.GetTexImage(target, level, format, PixelType.Float, handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
            return new Pixels(width, height, channels, data);
        }
    }

    internal static class Gpu
    {
        /// <summary>
        /// An acquired, clamped float texture whose texel (x, y) holds grey(x, y) in RGB; row 0 is uploaded first.
        /// </summary>
        public static Texture2D Grey(int width, int height, Func<int, int, float> grey)
        {
            var data = new float[width * height * 3];
            for (int i = 0; i < data.Length; ++i)
                data[i] = grey(i / 3 % width, i / 3 / width);
            var image = new Image();
            image.SetFloats(width, height, 3, data);
            return Upload(image);
        }

        /// <summary>
        /// The image as an acquired, clamped texture without anisotropic filtering: llvmpipe's
        /// anisotropic filter (every texture gets the maximum) blurs even a 1:1 mapping, and the
        /// filters' own sampling is what the tests check.
        /// </summary>
        public static Texture2D Upload(Image image)
        {
            var texture = new Texture2D("input", TextureWrapMode.ClampToEdge);
            texture.Acquire();
            texture.SetImage(image);
            texture.Bind(0);
            GL.TexParameteri(TextureTarget.Texture2D, TextureParameterName.TextureMaxAnisotropyExt, 1);
            return texture;
        }

        /// <summary>
        /// An acquired framebuffer with the texture as its only colour attachment.
        /// </summary>
        public static FrameBuffer Target(Texture2D texture)
        {
            var framebuffer = new FrameBuffer("target");
            framebuffer.Acquire();
            framebuffer.Bind();
            framebuffer.AttachColor(0, texture);
            framebuffer.Link();
            framebuffer.AssertComplete();
            return framebuffer;
        }
    }
}
