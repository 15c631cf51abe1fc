/*
 * Wraps one OpenGL texture name for a fixed target, created in AcquireResources and deleted in
 * DisposeResources through the BaseDisposable lifecycle. Width, Height and uploading pixels are
 * left to subclasses. SetDefaultTexParameters does not bind anything itself, so it must run while
 * this texture is bound to _target.
 */
using OpenGL;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class BaseTexture : BaseDisposable {

        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public uint tex;

        protected TextureTarget _target;
        protected TextureWrapMode _wrapmode = TextureWrapMode.Repeat;

        public BaseTexture( string name, TextureTarget target) : base( name) {
            _target = target;
        }

        public BaseTexture( string name, TextureTarget target, TextureWrapMode wrapmode) : base( name) {
            _target = target;
            _wrapmode = wrapmode;
        }

        public void Bind( int unit) {
            AssertAcquired();
            // The unit must be made active before binding, because BindTexture attaches to the
            // active unit; unit 3 gives Texture0 + 3, the fourth unit.
            GL.ActiveTexture( TextureUnit.Texture0 + unit);
            GL.BindTexture( _target, tex);
        }

        protected void SetDefaultTexParameters() {
            GL.TexParameteri( _target, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameteri( _target, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Linear);
            GL.TexParameteri( _target, TextureParameterName.TextureWrapS, (int)_wrapmode);
            GL.TexParameteri( _target, TextureParameterName.TextureWrapT, (int)_wrapmode);
            GL.TexParameteri( _target, TextureParameterName.TextureWrapR, (int)_wrapmode);
            int[] val = new int[1];
            // Anisotropic filtering is set to the largest value the driver reports, not to a fixed
            // level.
            GL.GetIntegerv(GetIntegerMode.MaxTextureMaxAnisotropyExt, val);
            GL.TexParameteri( _target, TextureParameterName.TextureMaxAnisotropyExt, val[0]);
        }

        public void GenerateMipMaps() {
            AssertAcquired();
            GL.BindTexture( _target, tex);
            // Mipmapped minification is switched on here. Unbinding afterwards leaves target 0 on
            // whichever unit was active.
            GL.TexParameteri( _target, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
            GL.GenerateMipmap( (GenerateMipmapTarget)_target);
            GL.BindTexture( _target, 0);
        }

        protected override void AcquireResources() {
            uint[] ttex = new uint[1];
            GL.GenTextures( 1, ttex);
            tex = ttex[0];
        }

        protected override void DisposeResources() {
            GL.DeleteTextures( 1, new [] {tex});
        }
    }
}
