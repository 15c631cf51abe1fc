/*
 * Renders an incoming framebuffer's color texture on a quad model built in Initialize with a
 * placeholder texture and two parameters set to 1. Execute needs platform assigned. It passes two
 * factors derived from the framebuffer's and the output's aspect ratios as model parameters, swaps
 * in the framebuffer's texture and renders.
 */
using OpenGL;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy.Nodes {
    public class QuadBlit
    {
        private const string FboName = "fbo";

        private readonly Pins inputs = new Pins
        {
            {FboName, new Pin<Framebuffer>()},
        };

        private readonly Pins outputs = new Pins();

        public PlatformUserData platform;
        private Model _quadModel;

        public void Initialize()
        {
            LegacyResources.Load();
            var quad = Jco.GetMesh("quad");
            var shader = Jco.GetShader("blit");

            _quadModel = Model.make(
                quad,
                shader,
                new Texture[] {
                    Texture.getDefault()
                },
                new float[] { 1.0f, 1.0f },
                new mat4[] { }
            );
        }

        public void Execute(double time)
        {
            var fboIn = inputs.Get<Framebuffer>(FboName);
            if (fboIn == null)
                return;

            // Worked case: a 1024x1024 buffer on a 1920x1080 output gives targetAspect 1,
            // outputAspect about 1.78 and ph 1080. That is not above 1920, so parameter 0 becomes
            // about 0.56 and parameter 1 becomes 1.
            var targetAspect = (float) fboIn.width / fboIn.height;
            var outputAspect = platform.resolution.x / platform.resolution.y;
            var ph = platform.resolution.y * targetAspect;
            // Nearest filtering applies only to this draw; the final line restores Linear for
            // other users of the texture.
            fboIn.colorTexture.setInterpolation(InterpolationMode.Nearest, InterpolationMode.Nearest);
            if (ph > platform.resolution.x)
            {
                _quadModel.setParam(0, 1f);
                _quadModel.setParam(1, outputAspect / targetAspect);
            }
            else
            {
                _quadModel.setParam(0, targetAspect / outputAspect);
                _quadModel.setParam(1, 1f);
            }

            _quadModel.setTexture(0, fboIn.colorTexture);
            _quadModel.render();
            fboIn.colorTexture.setInterpolation(InterpolationMode.Linear, InterpolationMode.Linear);
        }
    }
}
