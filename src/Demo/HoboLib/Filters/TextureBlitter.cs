
/*
 * Copies the color texture to the output unchanged, sampling it at each fragment's uv through the
 * passthrough vertex stage, and sets no uniforms of its own.
 */
namespace Syvidor.Demo.HoboLib.Filters
{
    public class TextureBlitter : BaseFilter
    {
        public TextureBlitter(string name) : base(name)
        {
            _vertex_source = _passthrough_vertex_source;
            _fragment_source = _blitter_fragment_source;
        }

        private static string _blitter_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D color;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
in vec2 uv;
layout(location=0) out vec4 out_col;
void main() {
    out_col = texture(color, uv);
}";
    }
}
