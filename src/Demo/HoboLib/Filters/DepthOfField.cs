/*
 * Blurs the out-of-focus parts of a color texture using its depth. DoApply binds DepthTexture to
 * unit 1 and uploads the focus settings to uniform locations 20 to 25. The fragment shader
 * converts depth samples to distances and averages nearby color taps, but only those that fall
 * outside the sharp band. DepthTexture must be set before the filter is applied, because DoApply
 * calls Bind on it.
 */
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Filters
{
    public class DepthOfField : BaseFilter
    {
        public Texture2D DepthTexture { get; set; }
        public float Size { get; set; }
        public float ZNear { get; set; }
        public float ZFar { get; set; }
        public float FocusCenter { get; set; }
        public float FocusRange { get; set; }
        public float DefocusRange { get; set; }

        public DepthOfField(string name) : base(name)
        {
            _vertex_source = _passthrough_vertex_source;
            _fragment_source = _depthoffield_fragment_source;
        }

        protected override void DoApply()
        {
            // Texture unit 1 and sampler location 1 must match, because the shader reads depth
            // through sampler location 1.
            DepthTexture.Bind(1);
            _shader.SetUniformI(1, 1);
            // Size is uploaded as at least 1.0, so a value of 0.5 or a negative value becomes 1.0.
            if (Size > 1.0f) _shader.SetUniformF(20, Size);
            else _shader.SetUniformF(20, 1.0f);
            _shader.SetUniformF(21, ZNear);
            _shader.SetUniformF(22, ZFar);
            _shader.SetUniformF(23, FocusCenter);
            _shader.SetUniformF(24, FocusRange);
            _shader.SetUniformF(25, DefocusRange);
        }

        /// <summary>
        /// get_depth returns zfar when dsample is 1. Focus center 10, range 2 and defocus 3 give a
        /// sharp band of 8..12, which fades out over 5..8 and 12..15. About 6×6 taps, spaced a
        /// fifth of size/1024 apart, are each added with weight 1. A tap counts only if its offset
        /// is shorter than scls and either the tap is nearer than focusnear or the center is
        /// farther than focusfar. scls is 0 for a tap depth inside 8..12 and size/1024 beyond
        /// 5..15.
        /// </summary>
        private static string _depthoffield_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D color;
layout(location=1) uniform sampler2D depth;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
layout(location=20) uniform float size;
layout(location=21) uniform float znear;
layout(location=22) uniform float zfar;
layout(location=23) uniform float focuscenter;
layout(location=24) uniform float focusrange;
layout(location=25) uniform float defocusrange;
in vec2 uv;
layout(location=0) out vec4 out_col;
float aspect = float(width)/float(height);
float focusnear = focuscenter-focusrange;
float focusfar = focuscenter+focusrange;
float defocusnear = focusnear-defocusrange;
float defocusfar = focusfar+defocusrange;
float get_depth(vec2 tc) {
    float dsample = texture(depth, tc).r;
    float z = (2. * znear) / (zfar + znear - dsample * (zfar - znear));
    return z * (zfar - znear) + znear;
}
void main() {
    vec3 sum = texture(color, uv).rgb;
    float wsum = 1.;
    float x,y;
    vec2 range = vec2(size/1024., size*aspect/1024.);
    vec2 step = range * 0.2;
    range = range*0.5;
    float depthc = get_depth(uv);
    for (y=-range.y; y <= range.y; y+=step.y) {
        for (x=-range.x; x <= range.x; x+=step.x) {
            vec2 tc = vec2(x,y);
            float ll = sqrt(dot(tc,tc));
            tc = uv+tc;
            float depths = get_depth(tc);
            float scls = (1 - smoothstep(defocusnear, focusnear, depths) * (1. - smoothstep(focusfar, defocusfar, depths))) * size / 1024.0;
            if (ll < scls && ((depths < focusnear) || (depthc > focusfar))) {
                sum += texture(color, tc).rgb;
                wsum += 1.;
            }
        }
    }
    out_col = vec4(sum/wsum, 1.);
    //out_col = vec4(vec3(depthc/zfar),1.);
}";
    }
}
