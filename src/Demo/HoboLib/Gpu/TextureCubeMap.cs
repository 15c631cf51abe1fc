/*
 * A cube map texture whose six faces get empty storage of one size and format. Faces are addressed
 * as TextureCubeMapPositiveX plus 0 to 5.
 */
using OpenGL;
using System;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class TextureCubeMap : BaseTexture
    {
        public TextureCubeMap(string name) : base(name, TextureTarget.TextureCubeMap)
        {
            // Set in the constructor so that clamping is in place when SetData applies the default
            // parameters.
            _wrapmode = TextureWrapMode.ClampToEdge;
        }

        void SetData(int width, int height, PixelInternalFormat pixelinternalformat, PixelFormat pixelformat, PixelType pixeltype)
        {
            AssertAcquired();
            GL.BindTexture(_target, tex);
            SetDefaultTexParameters();
            // Offsets 0 to 5 cover the six faces in GL order, all at the same size, so Width and
            // Height hold one size for the whole cube.
            for (int idx = 0; idx < 6; ++idx)
                GL.TexImage2D(TextureTarget.TextureCubeMapPositiveX + idx, 0, pixelinternalformat, width, height, 0, pixelformat, pixeltype, IntPtr.Zero);
            GL.BindTexture(_target, 0);
            Width = width;
            Height = height;
        }

        public void SetEmptyDepth(int width, int height)
        {
            SetData(width, height, PixelInternalFormat.DepthComponent24, PixelFormat.DepthComponent, PixelType.Float);
        }

        public void SetEmptyFloat(int width, int height)
        {
            SetData(width, height, PixelInternalFormat.Rgb16f, PixelFormat.Rgb, PixelType.Float);
        }

        public void SetEmptyByte(int width, int height)
        {
            SetData(width, height, PixelInternalFormat.Rgb8, PixelFormat.Rgb, PixelType.Float);
        }
    }
}
