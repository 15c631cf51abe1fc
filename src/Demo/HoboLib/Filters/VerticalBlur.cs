
/*
 * Blurs along y. DoApply uploads Size to location 20, and the shader turns it into a reach of
 * size/height in uv. Color is clamped to 0..1 and summed from taps one texel apart above and
 * below, with a weight that tapers toward zero at the reach.
 */
namespace Syvidor.Demo.HoboLib.Filters
{
    public class VerticalBlur : BaseFilter
    {
        public int Size { get; set; }

        public VerticalBlur(string name) : base(name)
        {
            _vertex_source = _passthrough_vertex_source;
            _fragment_source = _blur_fragment_source;
        }

        protected override void DoApply()
        {
            _shader.SetUniformI(20, Size);
        }

        /// <summary>
        /// wsum starts at 1 to account for the center tap. Side taps add only rgb, so the output
        /// alpha is the clamped center alpha. Size 3 at height 1000 gives a reach of 0.003 with
        /// taps at 0.001 and 0.002 on each side. Size 1 or less gives no side taps, so the output
        /// is just the clamped center color.
        /// </summary>
        private static string _blur_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D color;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
layout(location=20) uniform int size;
in vec2 uv;
layout(location=0) out vec4 out_col;
vec2 inv_resolution=vec2(1.0/width, 1.0/height);
float limit = size/float(height);
void main() {
    vec4 sum = vec4(0.);
    float wsum = 1.;
    float tap;
    for (tap=limit-inv_resolution.y; tap>0; tap-=inv_resolution.y) {
        float wgt = smoothstep(limit, 0, tap);
        vec2 uvt = uv - vec2(0, tap);
        sum.rgb += wgt * clamp(texture(color, uvt).rgb, 0, 1);
        wsum += wgt;
    }
    sum += clamp(texture(color, uv), 0, 1);
    for (tap=inv_resolution.y; tap<limit; tap+=inv_resolution.y) {
        float wgt = smoothstep(limit, 0, tap);
        vec2 uvt = uv + vec2(0, tap);
        sum.rgb += wgt * clamp(texture(color, uvt).rgb, 0, 1);
        wsum += wgt;
    }
    out_col = vec4(sum.rgb / wsum, sum.a);
}";
    }
}
