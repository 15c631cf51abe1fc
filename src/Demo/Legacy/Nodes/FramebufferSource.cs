/*
 * Graph node that owns one framebuffer and publishes it on its fbo output on each Execute.
 * Initialize builds a 1024x1024 buffer that matches the default width and height inputs. Execute
 * discards and rebuilds the buffer whenever either input differs from the stored size, and
 * Shutdown discards it.
 */
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy.Nodes {
    public class FramebufferSource {
        private const string WidthName = "width";
        private const string HeightName = "height";
        private const string FboName = "fbo";

        private readonly Pins inputs = new Pins
        {
            {WidthName, 1024},
            {HeightName, 1024},
        };

        private readonly Pins outputs = new Pins
        {
            {FboName, new Pin<Framebuffer>()},
        };

        private int _width;
        private int _height;
        private Framebuffer _fbo;

        public void Initialize()
        {
            _width = _height = 1024;
            _fbo = Framebuffer.make(_width, _height);
        }

        public void Execute(double time)
        {
            var newWidth = inputs.Get<int>(WidthName);
            var newHeight = inputs.Get<int>(HeightName);
            if (newWidth != _width || newHeight != _height)
            {
                // The null-conditional covers Execute running before Initialize: the stored size
                // is then 0x0, so the default 1024 inputs force a rebuild while _fbo is still
                // null.
                _fbo?.discard();
                _width = newWidth;
                _height = newHeight;

                _fbo = Framebuffer.make(_width, _height);
            }

            outputs.Set(FboName, _fbo);
        }

        public void Shutdown()
        {
            _fbo?.discard();
            _fbo = null;
        }
    }
}
