/*
 * Wraps an OpenGL framebuffer object. AcquireResources generates the handle, and the Attach
 * methods bind textures to color or depth points after checking that all share one size. Link sets
 * the draw buffers from the attached color indices, and the blit methods copy color into another
 * framebuffer. Handle 0 is GL's default framebuffer, reached through the lazily created Default
 * instance, whose size is set with SetDimensions. The attach and Link calls act on whichever
 * framebuffer is bound, so Bind must come first.
 */
using OpenGL;
using System;
using System.Collections.Generic;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class FrameBuffer : BaseDisposable
    {
        uint _fbo;
        int _width, _height;
        /// <summary>
        /// Keyed by attachment index. Attaching again at an index replaces the entry, and Link
        /// turns the keys into ColorAttachment0 + index draw buffers.
        /// </summary>
        Dictionary<int, BaseTexture> _colortex = new Dictionary<int, BaseTexture>();
        BaseTexture _depthtex;
        /// <summary>
        /// The Default getter creates this without acquiring it, so its handle stays 0 and binding
        /// it targets GL's default framebuffer.
        /// </summary>
        static FrameBuffer _default;

        public int Width => _width;
        public int Height => _height;

        static public FrameBuffer Default
        {
            get
            {
                if(_default == null)
                    _default = new FrameBuffer("default framebuffer") { _allowUnacquiredDispose = true }; // ugly hack
                return _default;
            }
        }

        public FrameBuffer(string name) : base(name) { }

        public void AssertComplete()
        {
            // Checks whatever framebuffer is bound to the Framebuffer target, which is not
            // necessarily this one, so Bind first.
            if (GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer) != FramebufferErrorCode.FramebufferComplete)
                throw new InvalidOperationException("HoboLib.Framebuffer: incomplete");
        }

        public void Bind()
        {
            // Handle 0 needs no acquisition; any other handle must be acquired before it is bound.
            if(_fbo != 0)
                AssertAcquired();
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _fbo);
        }

        void CheckDimensions(BaseTexture texture)
        {
            AssertAcquired();
            // The first attached texture sets the size, and later ones must match it exactly.
            // Example: attaching a 1024x768 color texture and then a 512x512 depth texture throws.
            if (_width == 0) // no dimensions yet, probably created by default
            {
                _width = texture.Width;
                _height = texture.Height;
                return;
            }

            if (texture.Width != _width || texture.Height != _height)
                throw new InvalidOperationException("HoboLib.Gpu.FrameBuffer: texture resolution does not match");
        }

        /// <summary>
        /// Zeroing the size lets the next attachment define a new one, for example before attaching
        /// resized textures.
        /// </summary>
        public void ClearDimensions()
        {
            _width = 0;
            _height = 0;
        }

        public void SetDimensions(int ww, int hh)
        {
            // Only the default framebuffer takes an explicit size; a generated one gets its size
            // from its attachments.
            if (_fbo != 0)
                throw new InvalidOperationException("HoboLib.Gpu.FrameBuffer: cannot set dimensions for non-default framebuffer");
            _width = ww;
            _height = hh;
        }

        /// <summary>
        /// DrawBuffers applies to the bound framebuffer, so this one must be bound. Example: color
        /// at indices 0 and 2 gives ColorAttachment0 and ColorAttachment0+2, in the dictionary's
        /// enumeration order.
        /// </summary>
        public void Link()
        {
            AssertAcquired();
            if (_colortex.Count > 0)
            {
                int[] bufs = new int[_colortex.Count];
                int i = 0;
                foreach (var kvp in _colortex)
                {
                    bufs[i] = (int)FramebufferAttachment.ColorAttachment0 + kvp.Key;
                    ++i;
                }
                GL.DrawBuffers(bufs.Length, bufs);
            }
            else
                GL.DrawBuffer(DrawBufferMode.None);
        }

        void AddColorTexture(int index, BaseTexture texture)
        {
            _colortex[index] = texture;
        }

        public void AttachDepth(Texture2D texture)
        {
            CheckDimensions(texture);
            _depthtex = texture;
            // Attaches mip level 0 to the currently bound framebuffer.
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, TextureTarget.Texture2D, texture.tex, 0);
        }

        public void AttachDepthCubeMap(TextureCubeMap texture)
        {
            CheckDimensions(texture);
            _depthtex = texture;
            // Passing the whole cube map with no face attaches every face at once as a layered
            // depth attachment.
            GL.FramebufferTexture(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, texture.tex, 0);
        }

        public void AttachColor(int index, Texture2D texture, int miplevel)
        {
            CheckDimensions(texture);
            AddColorTexture(index, texture);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0 + index, TextureTarget.Texture2D, texture.tex, miplevel);
        }

        public void AttachColor(int index, Texture2D texture)
        {
            AttachColor(index, texture, 0);
        }

        public void AttachColorCubeMapFace(int index, TextureCubeMap texture, int face, int miplevel)
        {
            CheckDimensions(texture);
            AddColorTexture(index, texture);
            // face is an offset from TextureCubeMapPositiveX: for example face 2 gives 0x8517,
            // positive Y.
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0 + index, TextureTarget.TextureCubeMapPositiveX + face, texture.tex, miplevel);
        }

        public void AttachColorCubeMapFace(int index, TextureCubeMap texture, int face)
        {
            AttachColorCubeMapFace(index, texture, face, 0);
        }

        public void AttachColorCubeMap(int index, TextureCubeMap texture, int miplevel)
        {
            CheckDimensions(texture);
            AddColorTexture(index, texture);
            // Attaches all six faces as a layered color attachment at the given mip level.
            GL.FramebufferTexture(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0 + index, texture.tex, miplevel);
        }

        public void AttachColorCubeMap(int index, TextureCubeMap texture)
        {
            AttachColorCubeMap(index, texture, 0);
        }

        public void StretchBlit(FrameBuffer fb)
        {
            // Copies the whole color area and stretches it to fb's full size with linear
            // filtering, ignoring aspect. Example: 1920x1080 into 800x600 scales width and height
            // differently.
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, _fbo);
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, fb._fbo);
            GL.BlitFramebuffer(0, 0, _width, _height, 0, 0, fb._width, fb._height, ClearBufferMask.ColorBufferBit, TextureMinFilter.Linear);
            // All three targets are reset to 0, so afterwards the default framebuffer is bound
            // rather than whatever was bound before.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, 0);
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, 0);
        }

        public void AspectBlit(FrameBuffer fb)
        {
            // Takes the smaller of the two scale ratios so the whole image fits, then centres it,
            // leaving bars. Example: 1920x1080 into 800x600 gives ratios 0.4167 and 0.5556. The
            // ratio is 0.4167, so the blit is 800x450 at left 0 and top 75.
            float ratiowidth = (float)fb._width / (float)_width;
            float ratioheight = (float)fb._height / (float)_height;
            float ratio = ratiowidth > ratioheight ? ratioheight : ratiowidth;

            int blitwidth = (int)((float)_width * ratio);
            int blitheight = (int)((float)_height * ratio);
            int blitleft = (fb._width - blitwidth) / 2;
            int blittop = (fb._height - blitheight) / 2;

            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, _fbo);
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, fb._fbo);
            GL.BlitFramebuffer(0, 0, _width, _height, blitleft, blittop, blitleft + blitwidth, blittop + blitheight, ClearBufferMask.ColorBufferBit, TextureMinFilter.Linear);
            GL.BindFramebuffer(FramebufferTarget.ReadFramebuffer, 0);
            GL.BindFramebuffer(FramebufferTarget.DrawFramebuffer, 0);
        }

        protected override void AcquireResources()
        {
            // Only reserves a name; GL creates the object when it is first bound.
            uint[] fbo = new uint[1];
            GL.GenFramebuffers(1, fbo);
            _fbo = fbo[0];
        }

        protected override void DisposeResources()
        {
            // Handle 0 is the default framebuffer and is never deleted.
            if (_fbo != 0)
                GL.DeleteFramebuffers(1, new uint[] { _fbo });
        }
    }
}
