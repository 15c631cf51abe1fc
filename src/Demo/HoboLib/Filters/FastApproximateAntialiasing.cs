
/*
 * Smooths jagged edges in one pass over a single texture. The vertex shader maps clip-space
 * positions in -1..1 to uv 0..1 and also outputs a copy shifted by three quarters of a texel
 * toward lower coordinates. The fragment shader reads four luma samples around that shifted point
 * plus the center, estimates an edge direction from them, and blends taps along that direction.
 * There is no DoApply override, so only the texture and the width and height uniforms drive it.
 */
namespace Syvidor.Demo.HoboLib.Filters
{
    public class FastApproximateAntialiasing : BaseFilter
    {
        public FastApproximateAntialiasing(string name) : base(name)
        {
            _vertex_source = _fxaa_vertex_source;
            _fragment_source = _fxaa_fragment_source;
        }

        /// <summary>
        /// uv_shift is uv minus 0.75 texel on each axis, so the offset lookups at (1,0), (0,1) and
        /// (1,1) texels land around the pixel being shaded.
        /// </summary>
        private static string _fxaa_vertex_source =
@"#version 430 core
layout(location=0) in vec2 in_pos;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
out vec2 uv;
out vec2 uv_shift;
vec2 inv_resolution=vec2(1.0/width, 1.0/height);
void main(void) {
    #define FXAA_SUBPIX_SHIFT (1.0/4.0)
    gl_Position = vec4(in_pos, 0, 1);
    uv = in_pos*0.5 + 0.5;
    uv_shift = uv - (inv_resolution * (0.5 + FXAA_SUBPIX_SHIFT));
}";

        /// <summary>
        /// dirReduce keeps the divisor above zero; for example, four lumas of 1 give max(0.125,
        /// 1/128) = 0.125. Dividing by the smaller |dir| component plus dirReduce stretches dir,
        /// which is then clamped to ±8 texels. rgbA averages two taps at ±1/6 of dir, and rgbB also
        /// mixes in two taps at ±1/2. rgbA replaces rgbB when rgbB's luma falls outside the min–max
        /// of the five samples read first.
        /// </summary>
        private static string _fxaa_fragment_source =
@"#version 430 core
layout(location=0) uniform sampler2D tex;
layout(location=10) uniform int width;
layout(location=11) uniform int height;
in vec2 uv;
in vec2 uv_shift;
layout(location=0) out vec4 out_col;
vec2 inv_resolution=vec2(1.0/width, 1.0/height);
vec3 Fxaa() {
    #define FXAA_REDUCE_MIN   (1.0/128.0)
    #define FXAA_REDUCE_MUL   (1.0/8.0)
    #define FXAA_SPAN_MAX     8.0
    vec3 rgbNW = textureLod(tex, uv_shift, 0.0).xyz;
    vec3 rgbNE = textureLodOffset(tex, uv_shift, 0.0, ivec2(1,0)).xyz;
    vec3 rgbSW = textureLodOffset(tex, uv_shift, 0.0, ivec2(0,1)).xyz;
    vec3 rgbSE = textureLodOffset(tex, uv_shift, 0.0, ivec2(1,1)).xyz;
    vec3 rgbM  = textureLod(tex, uv, 0.0).xyz;
    vec3 luma = vec3(0.299, 0.587, 0.114);
    float lumaNW = dot(rgbNW, luma);
    float lumaNE = dot(rgbNE, luma);
    float lumaSW = dot(rgbSW, luma);
    float lumaSE = dot(rgbSE, luma);
    float lumaM  = dot(rgbM,  luma);
    float lumaMin = min(lumaM, min(min(lumaNW, lumaNE), min(lumaSW, lumaSE)));
    float lumaMax = max(lumaM, max(max(lumaNW, lumaNE), max(lumaSW, lumaSE)));
    vec2 dir; 
    dir.x = -((lumaNW + lumaNE) - (lumaSW + lumaSE));
    dir.y =  ((lumaNW + lumaSW) - (lumaNE + lumaSE));
    float dirReduce = max(
        (lumaNW + lumaNE + lumaSW + lumaSE) * (0.25 * FXAA_REDUCE_MUL),
        FXAA_REDUCE_MIN);
    float rcpDirMin = 1.0/(min(abs(dir.x), abs(dir.y)) + dirReduce);
    dir = min(vec2( FXAA_SPAN_MAX,  FXAA_SPAN_MAX), 
        max(vec2(-FXAA_SPAN_MAX, -FXAA_SPAN_MAX), 
        dir * rcpDirMin)) * inv_resolution;
    vec3 rgbA = (1.0/2.0) * (
        textureLod(tex, uv + dir * (1.0/3.0 - 0.5), 0.0).xyz +
        textureLod(tex, uv + dir * (2.0/3.0 - 0.5), 0.0).xyz);
    vec3 rgbB = rgbA * (1.0/2.0) + (1.0/4.0) * (
        textureLod(tex, uv + dir * (0.0/3.0 - 0.5), 0.0).xyz +
        textureLod(tex, uv + dir * (3.0/3.0 - 0.5), 0.0).xyz);
    float lumaB = dot(rgbB, luma);
    if((lumaB < lumaMin) || (lumaB > lumaMax)) return rgbA;
    return rgbB;
}
void main() { 
    out_col = vec4(Fxaa(), 1.0);
}";
    }
}
