
/*
 * Maps high-range color to display range. DoApply uploads Exposure and Offset (defaults 1 and 0)
 * to locations 20 and 21. The shader scales and offsets the color, clamps it at zero, applies a
 * rational curve limited to 0..1, and then applies gamma 1/2.2, leaving alpha unchanged.
 */
namespace Syvidor.Demo.HoboLib.Filters
{
    public class FilmicToneMapper : BaseFilter
    {
        public float Exposure { get; set; }
        public float Offset { get; set; }

        public FilmicToneMapper(string name) : base(name)
        {
            Exposure = 1.0f;
            Offset = 0.0f;
            _vertex_source = _passthrough_vertex_source;
            _fragment_source = _filmic_fragment_source;
        }

        protected override void DoApply()
        {
            _shader.SetUniformF(20, Exposure);
            _shader.SetUniformF(21, Offset);
        }

        /// <summary>
        /// Worked value: an input of 1.0 gives 2.54/3.16 ≈ 0.80 from the curve and ≈ 0.91 after
        /// gamma, while an input of 0 stays 0.
        /// </summary>
        private static string _filmic_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D color;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
layout(location=20) uniform float exposure;
layout(location=21) uniform float offset;
in vec2 uv;
layout(location=0) out vec4 out_col;
vec3 filmic(vec3 x){
    float a = 2.51f;
    float b = 0.03f;
    float c = 2.43f;
    float d = 0.59f;
    float e = 0.14f;
    return clamp((x*(a*x+b))/(x*(c*x+d)+e),0,1);
}
void main() {
    vec4 col = texture(color, uv);
    col.rgb = filmic(max(exposure * col.rgb + offset, vec3(0)));
    out_col = vec4(pow(col.rgb, vec3(1.0/2.2)), col.a);
}";
    }
}
