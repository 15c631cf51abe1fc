/*
 * Checks that ScreenCapture.CreateBitmap returns the whole window at its size, with the image's
 * top row first. An in-process player is set to a 32x18 render resolution, apart from the window.
 * The front buffer is then painted red with a blue upper half under the GL fixture and captured.
 * Corner pixels read from the bitmap afterwards show whether the rows come out upright and whether
 * alpha is full.
 */
using OpenGL;
using Syvidor.Demo;
using Xunit;

namespace Syvidor.Tests.Render
{
    [Collection("GL")]
    public class ScreenCaptureTests
    {
        private readonly GlFixture _gl;

        public ScreenCaptureTests(GlFixture gl) => _gl = gl;

        [Fact]
        public void CaptureHoldsTheFrontBufferUprightAndOpaque()
        {
            using (var folder = new TempFolder())
            using (var player = InProcessPlayer.Create(folder, new ListLog()))
            {
                // The scripts render at a size of their own; the capture is the whole window.
                player.PlatformUserData.render_resolution = new Daltavia.Stubble.InteropTypes.vec2(32, 18);
                System.Drawing.Bitmap capture = null;
                _gl.Run(() =>
                {
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                    GL.DrawBuffer(DrawBufferMode.Front);
                    GL.ClearColor(1, 0, 0, 1);
                    GL.Clear(ClearBufferMask.ColorBufferBit);
                    // The upper half blue: GL counts rows from the bottom.
                    GL.Enable(EnableCap.ScissorTest);
                    // The window is 64x64, so a scissor from y=32 with height 32 covers the upper
                    // half in GL's bottom-up rows.
                    GL.Scissor(0, 32, 64, 32);
                    GL.ClearColor(0, 0, 1, 1);
                    GL.Clear(ClearBufferMask.ColorBufferBit);
                    GL.Disable(EnableCap.ScissorTest);
                    // Drawing goes back to the back buffer before the capture is taken.
                    GL.DrawBuffer(DrawBufferMode.Back);
                    capture = ScreenCapture.CreateBitmap();
                });

                using (capture)
                {
                    Assert.Equal(new System.Drawing.Size(64, 64), capture.Size);
                    // Bitmap row 0 is the top. Blue there and red at row 63 show the capture
                    // reverses GL's bottom-up row order.
                    Assert.Equal((255, 0, 0, 255), Argb(capture.GetPixel(5, 0)));
                    Assert.Equal((255, 255, 0, 0), Argb(capture.GetPixel(5, 63)));
                }
            }
        }

        /// <summary>
        /// Returns the colour as (A, R, G, B), so (255, 0, 0, 255) is opaque blue.
        /// </summary>
        private static (int, int, int, int) Argb(System.Drawing.Color color) => (color.A, color.R, color.G, color.B);
    }
}
