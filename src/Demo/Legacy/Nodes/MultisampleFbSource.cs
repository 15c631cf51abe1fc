/*
 * Same lifecycle as the plain framebuffer source, but for a multisample framebuffer whose sample
 * count is a third input. Initialize creates a 1024x1024 buffer with 2 samples to match the
 * default inputs, so the first Execute with defaults reuses it. Execute rebuilds the buffer when
 * width, height or samples change, and Shutdown releases it.
 */
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy.Nodes {
    public class MultisampleFbSource {
        private const string WidthName = "width";
        private const string HeightName = "height";
        private const string SamplesName = "samples";
        private const string FboName = "fbo";

        private readonly Pins inputs = new Pins
        {
            { WidthName, 1024 },
            { HeightName, 1024 },
            { SamplesName, 2 },
        };

        private readonly Pins outputs = new Pins
        {
            { FboName, new Pin<Framebuffer>() },
        };

        private int _width;
        private int _height;
        private int _samples;
        private MultisampleFramebuffer _fbo;

        public void Initialize()
        {
            _width = _height = 1024;
            _samples = 2;
            _fbo = MultisampleFramebuffer.make(_samples, _width, _height);
        }

        public void Execute(double time)
        {
            var newWidth = inputs.Get<int>(WidthName);
            var newHeight = inputs.Get<int>(HeightName);
            var newSamples = inputs.Get<int>(SamplesName);
            // A change in sample count alone also rebuilds: going from 2 to 4 samples at 1024x1024
            // discards the old buffer and makes a new one.
            if (newWidth != _width || newHeight != _height || newSamples != _samples)
            {
                _fbo?.discard();
                _width = newWidth;
                _height = newHeight;
                _samples = newSamples;

                _fbo = MultisampleFramebuffer.make(_samples, _width, _height);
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
