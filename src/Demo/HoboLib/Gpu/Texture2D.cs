/*
 * A 2D texture whose storage is allocated by SetData, either from an Image's byte or float pixels
 * or empty at a chosen format for render targets. An image given to the constructor is uploaded
 * during AcquireResources, mipmapped and then released; the other setters need an acquired
 * texture. Each upload binds the texture, applies default parameters, fills level 0, unbinds it,
 * and records the size that FrameBuffer checks.
 */
using OpenGL;
using System;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class Texture2D : BaseTexture
    {
        Image _image;

        public Texture2D(string name) : base(name, TextureTarget.Texture2D)
        {
        }

        public Texture2D(string name, TextureWrapMode wrapmode) : base(name, TextureTarget.Texture2D, wrapmode)
        {
        }

        public Texture2D(string name, Image img) : base(name, TextureTarget.Texture2D)
        {
            _image = img;
        }

        void SetData(int width, int height, PixelInternalFormat pixelinternalformat, PixelFormat pixelformat, PixelType pixeltype, IntPtr data)
        {
            AssertAcquired();
            GL.BindTexture(_target, tex);
            SetDefaultTexParameters();
            GL.TexImage2D(_target, 0, pixelinternalformat, width, height, 0, pixelformat, pixeltype, data);
            GL.BindTexture(_target, 0);
            Width = width;
            Height = height;
        }

        public void SetImage(Image img)
        {
            // Byte data wins over float data; an image with neither leaves the texture unchanged.
            if (img.ByteData != null)
            {
                // The pinner is passed where SetData expects an IntPtr and is disposed once the
                // upload returns.
                using (AutoPinner autopin = new AutoPinner(img.ByteData))
                {
                    // Bytes are read in BGRA order into an RGBA8 texture.
                    SetData(img.Width, img.Height, PixelInternalFormat.Rgba8, PixelFormat.Bgra, PixelType.UnsignedByte, autopin);
                }
            }
            else if (img.FloatData != null)
            {
                using (AutoPinner autopin = new AutoPinner(img.FloatData))
                {
                    // Float data is read as three floats per pixel into a 16-bit float RGBA
                    // texture.
                    SetData(img.Width, img.Height, PixelInternalFormat.Rgba16f, PixelFormat.Rgb, PixelType.Float, autopin);
                }
            }
        }

        public void SetEmptyDepth(int width, int height)
        {
            // IntPtr.Zero allocates storage without initial contents, here 32-bit depth for use as
            // a depth attachment.
            SetData(width, height, PixelInternalFormat.DepthComponent32, PixelFormat.DepthComponent, PixelType.Float, IntPtr.Zero);
        }

        public void SetEmptyByteRGBA(int width, int height)
        {
            SetData(width, height, PixelInternalFormat.Rgba8, PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
        }

        public void SetEmptyFloatRGB(int width, int height)
        {
            SetData(width, height, PixelInternalFormat.Rgb16f, PixelFormat.Rgb, PixelType.Float, IntPtr.Zero);
        }

        public void SetEmptyFloatRG(int width, int height)
        {
            SetData(width, height, PixelInternalFormat.Rg16f, PixelFormat.Rg, PixelType.Float, IntPtr.Zero);
        }

        protected override void AcquireResources()
        {
            base.AcquireResources();
            if (_image != null)
            {
                SetImage(_image);
                GenerateMipMaps();
                // Dropping the reference lets the pixel data be collected once it is on the GPU.
                _image = null;
            }

        }
    }
}
