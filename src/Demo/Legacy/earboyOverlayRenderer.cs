/*
 * Composites an overlay image over an incoming framebuffer, drawing into a framebuffer of its own
 * sized to the render resolution. Initialize must run before Execute, because it loads the legacy
 * resources and builds the quad model that Execute draws with. While the fbo input is null,
 * Execute does nothing and the output pin keeps its previous value. Otherwise it draws the input's
 * color texture, then, when the video pin is 0, the overlay texture chosen by the index pin, and
 * publishes its framebuffer. Shutdown discards that framebuffer, so a later Execute creates a new
 * one.
 */
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy
{
    public class EarboyOverlayRenderer
    {
        public PlatformUserData platform;

        // Inputs
        readonly Pins inputs = new Pins()
        {
            { FboName, new Pin<Framebuffer>(null) },
            { IndexName, 1 },
            { AlphaName, 1f },
            { WidthName, 1920 },
            { HeightName, 1080 },
            { VideoName, 0 },
            { ZoomName, 1f },
        };

        // Outputs
        readonly Pins outputs = new Pins()
        {
            { FboName, new Pin<Framebuffer>(null) },
        };

        // Pin names
        private const string FboName = "fbo";
        private const string IndexName = "index";
        private const string AlphaName = "alpha";
        private const string WidthName = "width";
        private const string HeightName = "height";
        private const string VideoName = "video";
        private const string ZoomName = "zoom";

        private Model _quad;
        private Framebuffer _fbo;
        private Shader _ovlShader;

        public void Initialize()
        {
            LegacyResources.Load();

            Mesh mesh = Jco.GetMesh("quad");
            _ovlShader = Jco.GetShader("overlayshader");

            _quad = Model.make(
                mesh,
                _ovlShader,
                new Texture[] {
                    Texture.getDefault(),
                    Texture.getDefault()
                },
                new float[] { 1.0f, 1.0f, 0.0f },
                new mat4[] { },
                false,
                2);
        }

        public void Execute(double time)
        {
            Framebuffer fboIn = inputs.Get<Framebuffer>(FboName);
            if (fboIn != null)
            {
                // The target is recreated only when it is absent or the render resolution has
                // changed, and the old one is discarded first.
                if (_fbo == null
                    || _fbo.width != (int)platform.render_resolution.x
                    || _fbo.height != (int)platform.render_resolution.y)
                {
                    _fbo?.discard();
                    _fbo = Framebuffer.make((int)platform.render_resolution.x, (int)platform.render_resolution.y);
                }

                _fbo.bind();
                // Clearing to transparent black keeps the previous frame from showing through.
                _fbo.clear(0f, 0f, 0f, 0f);

                // Zoom is the input height over the target height, so a 1080-high input drawn into
                // a 2160-high target gives 0.5.
                float zoom = fboIn.height / (float)_fbo.height;
                _quad.setParam(0, 1f);
                _quad.setParam(1, zoom);
                _quad.setParam(2, 1f);
                _quad.tex = new[] { fboIn.colorTexture };
                _quad.render();

                int video = inputs.Get<int>(VideoName);
                if (video == 0)
                {
                    // The overlay zoom is the height pin over the target height and is passed
                    // negated in param 1; param 2 carries the alpha pin.
                    float overlayZoom = inputs.Get<int>(HeightName) / (float)_fbo.height;
                    float alpha = inputs.Get<float>(AlphaName);
                    int overlayIndex = inputs.Get<int>(IndexName);

                    _quad.setParam(0, 1f);
                    _quad.setParam(1, -1f * overlayZoom);
                    _quad.setParam(2, alpha);
                    Texture overlayTexture = Jco.GetTexture($"ovl_{overlayIndex}_tex");
                    _quad.tex = new[] { overlayTexture };
                    _quad.shader = _ovlShader;
                    _quad.render();
                }

                _fbo.unbind();

                outputs.Set(FboName, _fbo);
            }
        }

        public void Shutdown()
        {
            _fbo?.discard();
            _fbo = null;
        }
    }
}
