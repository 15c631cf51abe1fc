/*
 * Publishes viewport pins derived from the platform's render width. Initialize and Shutdown do
 * nothing. Each Execute recomputes the width, a 16:9 height and a narrower cinemascope height, and
 * writes them to the outputs together with a fixed multisampling value.
 */
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy
{
    public class DemoGlobals
    {
        public PlatformUserData platform;

        // Inputs
        readonly Pins inputs = new Pins()
        {
            { "fuckit", 0f },
        };

        // Outputs
        readonly Pins outputs = new Pins()
        {
            { "viewport_width", 1920 },
            { "viewport_height", 1080 },
            { "viewport_height_cinemascope", 800 },
            { "multisampling", 4 },
        };

        // Pin names
        private const string FuckitName = "fuckit";
        private const string ViewportWidthName = "viewport_width";
        private const string ViewportHeightName = "viewport_height";
        private const string ViewportHeightCinemascopeName = "viewport_height_cinemascope";
        private const string MultiSamplingName = "multisampling";

        private int _w;
        private int _h;
        private int _hc;

        public void Initialize()
        {
        }

        public void Execute(double time)
        {
            _w = (int)platform.render_resolution.x;
            // Height follows width at 9/16, so 1920 * 0.5625 = 1080; the render height is never
            // read.
            _h = (int)(platform.render_resolution.x * 0.5625);
            // 0.41666... is 5/12, so a width of 1920 gives 800, the cinemascope default; the int
            // cast truncates any fraction.
            _hc = (int)(platform.render_resolution.x * 0.41666666666666666666);

            outputs.Set(ViewportWidthName, _w);
            outputs.Set(ViewportHeightName, _h);
            outputs.Set(ViewportHeightCinemascopeName, _hc);
            outputs.Set(MultiSamplingName, 4);
        }

        public void Shutdown()
        {
        }
    }
}
