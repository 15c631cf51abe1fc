
/*
 * Replaces each output pixel with the plain average of a small box of taps around its uv. DoApply
 * only uploads Size, to location 20.
 */
namespace Syvidor.Demo.HoboLib.Filters
{
    public class Downsampler : BaseFilter
    {
        public int Size { get; set; }

        public Downsampler(string name) : base(name)
        {
            _vertex_source = _passthrough_vertex_source;
            _fragment_source = _downsample_fragment_source;
        }

        protected override void DoApply()
        {
            _shader.SetUniformI(20, Size);
        }

        /// <summary>
        /// The box always spans ±0.5/width and ±0.5/height in uv, whatever size is, with about
        /// size+1 taps per axis. Size 4 gives x offsets of -0.5, -0.25, 0, 0.25 and 0.5 of 1/width,
        /// which is 25 taps each weighted 1.
        /// </summary>
        private static string _downsample_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D color;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
layout(location=20) uniform int size;
in vec2 uv;
layout(location=0) out vec4 out_col;
vec2 inv_resolution=vec2(1.0/(size*width), 1.0/(size*height));
float hsize = size*0.5;
float limit = size*0.5/float(height);
void main() {
    vec4 sum = vec4(0.);
    float wsum = 0.;
    float x,y;
    vec2 range = hsize*inv_resolution;
    for (y=uv.y-range.y; y <= uv.y+range.y; y+=inv_resolution.y) {
        for (x=uv.x-range.x; x <= uv.x+range.x; x+=inv_resolution.x) {
            sum += texture(color, vec2(x,y));
            wsum += 1.;
        }
    }
    out_col = sum / wsum;
}";
    }
}
