/*
 * Blends two textures per pixel as color·Scale + color2·Scale2, alpha included. DoApply binds
 * ColorTexture2 to unit 1 and points sampler location 1 at it, then uploads the two scales to
 * locations 20 and 21.
 */
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Filters
{
    public class TextureAdder : BaseFilter
    {
        public Texture2D ColorTexture2 { get; set; }
        public float Scale { get; set; }
        public float Scale2 { get; set; }

        public TextureAdder(string name) : base(name)
        {
            // With these defaults the output equals the first texture, but ColorTexture2 must
            // still be set, because DoApply calls Bind on it.
            Scale = 1.0f;
            Scale2 = 0.0f;
            _vertex_source = _passthrough_vertex_source;
            _fragment_source = _adder_fragment_source;
        }

        protected override void DoApply()
        {
            ColorTexture2.Bind(1);
            _shader.SetUniformI(1, 1);
            _shader.SetUniformF(20, Scale);
            _shader.SetUniformF(21, Scale2);
        }

        private static string _adder_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D color;
layout(location=1) uniform sampler2D color2;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
layout(location=20) uniform float scale;
layout(location=21) uniform float scale2;
in vec2 uv;
layout(location=0) out vec4 out_col;
void main() {
    vec4 col = texture(color, uv);
    vec4 col2 = texture(color2, uv);
    out_col = col*scale + col2*scale2;
}";
    }
}
